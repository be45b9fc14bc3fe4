// Part 005: the tree service's response types and completed-event arguments, as
// SoaTreeViewServiceClient and TreeView use them; fields as in part 016's server types.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ComponentArt.SOA.UI
{
    /// <summary>
    /// Name and Namespace set the data contract identity on the wire, so they have to match what
    /// the service writes, or deserialization fails. The KnownType list lets the serializer build
    /// any of the six derived replies wherever this base type is declared.
    /// </summary>
    [DataContract(Name = "SoaTreeViewResponse", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    [KnownType(typeof(SoaTreeViewCancelResponse))]
    [KnownType(typeof(SoaTreeViewGetNodesResponse))]
    [KnownType(typeof(SoaTreeViewAddResponse))]
    [KnownType(typeof(SoaTreeViewDeleteResponse))]
    [KnownType(typeof(SoaTreeViewEditResponse))]
    [KnownType(typeof(SoaTreeViewMoveResponse))]
    public class SoaTreeViewResponse
    {
        /// <summary>
        /// Tag is typed object, so whatever runtime value the service puts here has to be a type
        /// the serializer can resolve on this side, such as a primitive or one of the known types.
        /// </summary>
        [DataMember]
        public object Tag { get; set; }
    }

    /// <summary>
    /// Adds the Cancel flag. The add, delete, edit and move replies inherit it and declare no
    /// members of their own.
    /// </summary>
    [DataContract(Name = "SoaTreeViewCancelResponse", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaTreeViewCancelResponse : SoaTreeViewResponse
    {
        [DataMember]
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// This is the reply to a node request. Nodes arrive as an ObservableCollection, so a control
    /// bound to them sees later additions and removals.
    /// </summary>
    [DataContract(Name = "SoaTreeViewGetNodesResponse", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaTreeViewGetNodesResponse : SoaTreeViewResponse
    {
        [DataMember]
        public ObservableCollection<SoaTreeViewNode> Nodes { get; set; }
    }

    /// <summary>
    /// Differs from the delete, edit and move replies only in its contract name; all four carry
    /// just Tag and Cancel.
    /// </summary>
    [DataContract(Name = "SoaTreeViewAddResponse", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaTreeViewAddResponse : SoaTreeViewCancelResponse
    {
    }

    [DataContract(Name = "SoaTreeViewDeleteResponse", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaTreeViewDeleteResponse : SoaTreeViewCancelResponse
    {
    }

    [DataContract(Name = "SoaTreeViewEditResponse", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaTreeViewEditResponse : SoaTreeViewCancelResponse
    {
    }

    [DataContract(Name = "SoaTreeViewMoveResponse", Namespace = "http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
    public class SoaTreeViewMoveResponse : SoaTreeViewCancelResponse
    {
    }

    /// <summary>
    /// Hands a node request's outcome to event handlers. results is kept exactly as given, with the
    /// reply expected at index 0.
    /// </summary>
    public class GetNodesCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        public GetNodesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public SoaTreeViewGetNodesResponse Result
        {
            get
            {
                // Throws when Error is set (wrapping it) or when the call was cancelled, so a
                // failed call never reaches the index and cast below.
                this.RaiseExceptionIfNecessary();
                // The cast fails if index 0 holds another response type, and a null element comes
                // back as null.
                return (SoaTreeViewGetNodesResponse)this.results[0];
            }
        }
    }

    /// <summary>
    /// Same shape as GetNodesCompletedEventArgs, with Result typed as the add reply.
    /// </summary>
    public class AddNodeCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        public AddNodeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public SoaTreeViewAddResponse Result
        {
            get
            {
                // A handler that must not throw should check Error and Cancelled before reading
                // Result, which rethrows the failure.
                this.RaiseExceptionIfNecessary();
                return (SoaTreeViewAddResponse)this.results[0];
            }
        }
    }

    /// <summary>
    /// Typed for the delete reply; Result behaves as in the classes above.
    /// </summary>
    public class DeleteNodeCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        public DeleteNodeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public SoaTreeViewDeleteResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (SoaTreeViewDeleteResponse)this.results[0];
            }
        }
    }

    /// <summary>
    /// Typed for the edit reply.
    /// </summary>
    public class EditNodeCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        public EditNodeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public SoaTreeViewEditResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (SoaTreeViewEditResponse)this.results[0];
            }
        }
    }

    /// <summary>
    /// Typed for the move reply.
    /// </summary>
    public class MoveNodeCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        public MoveNodeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public SoaTreeViewMoveResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (SoaTreeViewMoveResponse)this.results[0];
            }
        }
    }
}
