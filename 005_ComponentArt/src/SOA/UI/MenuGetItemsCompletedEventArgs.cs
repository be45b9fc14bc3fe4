namespace ComponentArt.SOA.UI {
    using System.ServiceModel;
    using System;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
	public partial class MenuGetItemsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;


		public MenuGetItemsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public SoaMenuGetItemsResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((SoaMenuGetItemsResponse)(this.results[0]));
            }
        }
    }
}
