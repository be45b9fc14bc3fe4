// Part 004: completed-event arguments of the DataGrid service client's calls; Result is the
// call's response.
namespace ComponentArt.SOA.UI {

    /// <summary>
    /// Holds the outcome of a Select call: the result array, error, cancel flag and userState that
    /// the client's completion step passes in.
    /// </summary>
    public class SoaDataGridSelectCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        /// <summary>
        /// Holds the array OnEndSelect built, whose slot 0 is the response.
        /// </summary>
        private object[] results;

        public SoaDataGridSelectCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public SoaDataGridSelectResponse Result {
            get {
                // Throws when the call failed or was cancelled, so the cast below runs only for a
                // completed call.
                this.RaiseExceptionIfNecessary();
                return ((SoaDataGridSelectResponse)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Same shape for Group. Result reads slot 0 of the array OnEndGroup built.
    /// </summary>
    public class SoaDataGridGroupCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public SoaDataGridGroupCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public SoaDataGridGroupResponse Result {
            get {
                // Reading Result after a failed Group call throws instead of returning a value.
                this.RaiseExceptionIfNecessary();
                return ((SoaDataGridGroupResponse)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Outcome of an Update call. Result makes the same error check.
    /// </summary>
    public class SoaDataGridUpdateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public SoaDataGridUpdateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public SoaDataGridUpdateResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Casting slot 0 gives the update response built by OnEndUpdate.
                return ((SoaDataGridUpdateResponse)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Outcome of a Delete call. Result throws for a failed or cancelled call.
    /// </summary>
    public class SoaDataGridDeleteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public SoaDataGridDeleteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public SoaDataGridDeleteResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((SoaDataGridDeleteResponse)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Outcome of an Insert call. Slot 0 holds the insert response.
    /// </summary>
    public class SoaDataGridInsertCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public SoaDataGridInsertCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public SoaDataGridInsertResponse Result {
            get {
                // Check Error or Cancelled first to avoid the exception this raises.
                this.RaiseExceptionIfNecessary();
                return ((SoaDataGridInsertResponse)(this.results[0]));
            }
        }
    }
}
