// Part 004: client for the DataGrid service (ISoaDataGridService), with the members the DataGrid
// calls.
using System;
using System.ServiceModel;
using ComponentArt.SOA.UI;

namespace ComponentArt.SOA.Client {
    /// <summary>
    /// Represents a proxy for the SoaDataGridService defined remotely.
    /// </summary>
    public class SoaDataGridServiceClient : System.ServiceModel.ClientBase<ISoaDataGridService>, ISoaDataGridService {

        /// <summary>
        /// Each operation keeps three cached delegates: begin, end and completion. All start null,
        /// are created on the first call of that operation's Async method, and are then reused by
        /// every later call on this client.
        /// </summary>
        private BeginOperationDelegate onBeginSelectDelegate;

        /// <summary>
        /// Wraps OnEndSelect, which turns the response into the one-element result array.
        /// </summary>
        private EndOperationDelegate onEndSelectDelegate;

        /// <summary>
        /// Wraps OnSelectCompleted, the step that raises SelectCompleted once the call finishes.
        /// </summary>
        private System.Threading.SendOrPostCallback onSelectCompletedDelegate;

        /// <summary>
        /// The Group triple follows the same lazy pattern as Select and is filled by GroupAsync.
        /// </summary>
        private BeginOperationDelegate onBeginGroupDelegate;

        private EndOperationDelegate onEndGroupDelegate;

        private System.Threading.SendOrPostCallback onGroupCompletedDelegate;

        /// <summary>
        /// Filled by UpdateAsync on its first call.
        /// </summary>
        private BeginOperationDelegate onBeginUpdateDelegate;

        private EndOperationDelegate onEndUpdateDelegate;

        private System.Threading.SendOrPostCallback onUpdateCompletedDelegate;

        /// <summary>
        /// Filled by DeleteAsync on its first call.
        /// </summary>
        private BeginOperationDelegate onBeginDeleteDelegate;

        private EndOperationDelegate onEndDeleteDelegate;

        private System.Threading.SendOrPostCallback onDeleteCompletedDelegate;

        /// <summary>
        /// Filled by InsertAsync on its first call.
        /// </summary>
        private BeginOperationDelegate onBeginInsertDelegate;

        private EndOperationDelegate onEndInsertDelegate;

        private System.Threading.SendOrPostCallback onInsertCompletedDelegate;

        /// <summary>
        /// The endpoint is given only here, by binding and address. Channels for it come from the
        /// CreateChannel override below.
        /// </summary>
        public SoaDataGridServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        /// <summary>
        /// Occurs when a response to a service method call arrives.
        /// </summary>
        public event System.EventHandler<SoaDataGridSelectCompletedEventArgs> SelectCompleted;

        /// <summary>
        /// Occurs when a response to a service method call arrives.
        /// </summary>
        public event System.EventHandler<SoaDataGridGroupCompletedEventArgs> GroupCompleted;

        /// <summary>
        /// Occurs when a response to a service method call arrives.
        /// </summary>
        public event System.EventHandler<SoaDataGridUpdateCompletedEventArgs> UpdateCompleted;

        /// <summary>
        /// Occurs when a response to a service method call arrives.
        /// </summary>
        public event System.EventHandler<SoaDataGridDeleteCompletedEventArgs> DeleteCompleted;

        /// <summary>
        /// Occurs when a response to a service method call arrives.
        /// </summary>
        public event System.EventHandler<SoaDataGridInsertCompletedEventArgs> InsertCompleted;

        /// <summary>
        /// Explicit interface member. base.Channel is the channel that CreateChannel returns, so
        /// the request goes to that channel's BeginInvoke under the operation name Select.
        /// </summary>
        System.IAsyncResult ISoaDataGridService.BeginSelect(SoaDataGridSelectRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSelect(request, callback, asyncState);
        }

        /// <summary>
        /// Must be given the IAsyncResult that BeginSelect returned. A failed call surfaces its
        /// exception here rather than at BeginSelect.
        /// </summary>
        SoaDataGridSelectResponse ISoaDataGridService.EndSelect(System.IAsyncResult result) {
            return base.Channel.EndSelect(result);
        }

        /// <summary>
        /// Called by ClientBase.InvokeAsync with the array SelectAsync built, so index 0 always
        /// holds the request. The cast to the interface is needed to reach the explicit member.
        /// </summary>
        private System.IAsyncResult OnBeginSelect(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SoaDataGridSelectRequest request = ((SoaDataGridSelectRequest)(inValues[0]));
            return ((ISoaDataGridService)(this)).BeginSelect(request, callback, asyncState);
        }

        /// <summary>
        /// The response becomes the single element of the result array. The event args later read
        /// it back as results[0].
        /// </summary>
        private object[] OnEndSelect(System.IAsyncResult result) {
            SoaDataGridSelectResponse retVal = ((ISoaDataGridService)(this)).EndSelect(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// state is the InvokeAsyncCompletedEventArgs from InvokeAsync. It is posted through the
        /// synchronization context captured when the call began, so handlers run on that thread.
        /// With no subscriber, the response and any error are dropped.
        /// </summary>
        private void OnSelectCompleted(object state) {
            if ((this.SelectCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.SelectCompleted(this, new SoaDataGridSelectCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Passes a null userState, so handlers cannot tell overlapping Select calls apart by it.
        /// </summary>
        public void SelectAsync(SoaDataGridSelectRequest request) {
            this.SelectAsync(request, null);
        }

        /// <summary>
        /// Creates any missing delegates, then starts the call and returns at once. For example,
        /// two calls with userState 1 and 2 each raise SelectCompleted once, with e.UserState 1 or
        /// 2, in the order their responses complete.
        /// </summary>
        public void SelectAsync(SoaDataGridSelectRequest request, object userState) {
            if ((this.onBeginSelectDelegate == null)) {
                this.onBeginSelectDelegate = new BeginOperationDelegate(this.OnBeginSelect);
            }
            if ((this.onEndSelectDelegate == null)) {
                this.onEndSelectDelegate = new EndOperationDelegate(this.OnEndSelect);
            }
            if ((this.onSelectCompletedDelegate == null)) {
                this.onSelectCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSelectCompleted);
            }
            // The request is wrapped in a one-element array that OnBeginSelect unpacks. userState
            // comes back as the event's UserState.
            base.InvokeAsync(this.onBeginSelectDelegate, new object[] {
                        request}, this.onEndSelectDelegate, this.onSelectCompletedDelegate, userState);
        }

        /// <summary>
        /// Forwards to the channel's BeginInvoke under the operation name Group.
        /// </summary>
        System.IAsyncResult ISoaDataGridService.BeginGroup(SoaDataGridGroupRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGroup(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the Group call started by BeginGroup and returns its response.
        /// </summary>
        SoaDataGridGroupResponse ISoaDataGridService.EndGroup(System.IAsyncResult result) {
            return base.Channel.EndGroup(result);
        }

        /// <summary>
        /// Reads the request from slot 0 of the array GroupAsync passed in.
        /// </summary>
        private System.IAsyncResult OnBeginGroup(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SoaDataGridGroupRequest request = ((SoaDataGridGroupRequest)(inValues[0]));
            return ((ISoaDataGridService)(this)).BeginGroup(request, callback, asyncState);
        }

        /// <summary>
        /// Packs the group response as the only result, which
        /// SoaDataGridGroupCompletedEventArgs.Result reads back.
        /// </summary>
        private object[] OnEndGroup(System.IAsyncResult result) {
            SoaDataGridGroupResponse retVal = ((ISoaDataGridService)(this)).EndGroup(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Raises GroupCompleted on the caller's synchronization context. Nothing happens without a
        /// handler.
        /// </summary>
        private void OnGroupCompleted(object state) {
            if ((this.GroupCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GroupCompleted(this, new SoaDataGridGroupCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Starts a Group call with no userState.
        /// </summary>
        public void GroupAsync(SoaDataGridGroupRequest request) {
            this.GroupAsync(request, null);
        }

        /// <summary>
        /// Same lazy setup as SelectAsync. The completion handler is OnGroupCompleted, so results
        /// arrive only through GroupCompleted.
        /// </summary>
        public void GroupAsync(SoaDataGridGroupRequest request, object userState) {
            if ((this.onBeginGroupDelegate == null)) {
                this.onBeginGroupDelegate = new BeginOperationDelegate(this.OnBeginGroup);
            }
            if ((this.onEndGroupDelegate == null)) {
                this.onEndGroupDelegate = new EndOperationDelegate(this.OnEndGroup);
            }
            if ((this.onGroupCompletedDelegate == null)) {
                this.onGroupCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGroupCompleted);
            }
            base.InvokeAsync(this.onBeginGroupDelegate, new object[] {
                        request}, this.onEndGroupDelegate, this.onGroupCompletedDelegate, userState);
        }

        /// <summary>
        /// Update goes to the channel's BeginInvoke under the name Update.
        /// </summary>
        System.IAsyncResult ISoaDataGridService.BeginUpdate(SoaDataGridUpdateRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdate(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the update response or throws the call's failure.
        /// </summary>
        SoaDataGridUpdateResponse ISoaDataGridService.EndUpdate(System.IAsyncResult result) {
            return base.Channel.EndUpdate(result);
        }

        /// <summary>
        /// Unpacks the request that UpdateAsync put at index 0.
        /// </summary>
        private System.IAsyncResult OnBeginUpdate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SoaDataGridUpdateRequest request = ((SoaDataGridUpdateRequest)(inValues[0]));
            return ((ISoaDataGridService)(this)).BeginUpdate(request, callback, asyncState);
        }

        /// <summary>
        /// A one-element result array, so the event args' results[0] is the response.
        /// </summary>
        private object[] OnEndUpdate(System.IAsyncResult result) {
            SoaDataGridUpdateResponse retVal = ((ISoaDataGridService)(this)).EndUpdate(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Skips building event args when no one subscribes to UpdateCompleted.
        /// </summary>
        private void OnUpdateCompleted(object state) {
            if ((this.UpdateCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateCompleted(this, new SoaDataGridUpdateCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Starts an Update call with a null userState.
        /// </summary>
        public void UpdateAsync(SoaDataGridUpdateRequest request) {
            this.UpdateAsync(request, null);
        }

        /// <summary>
        /// Delegates are built once per client instance and shared by every later Update call.
        /// </summary>
        public void UpdateAsync(SoaDataGridUpdateRequest request, object userState) {
            if ((this.onBeginUpdateDelegate == null)) {
                this.onBeginUpdateDelegate = new BeginOperationDelegate(this.OnBeginUpdate);
            }
            if ((this.onEndUpdateDelegate == null)) {
                this.onEndUpdateDelegate = new EndOperationDelegate(this.OnEndUpdate);
            }
            if ((this.onUpdateCompletedDelegate == null)) {
                this.onUpdateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateDelegate, new object[] {
                        request}, this.onEndUpdateDelegate, this.onUpdateCompletedDelegate, userState);
        }

        /// <summary>
        /// Sent as the Delete operation through the nested channel.
        /// </summary>
        System.IAsyncResult ISoaDataGridService.BeginDelete(SoaDataGridDeleteRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDelete(request, callback, asyncState);
        }

        /// <summary>
        /// Completes a Delete call and returns its response.
        /// </summary>
        SoaDataGridDeleteResponse ISoaDataGridService.EndDelete(System.IAsyncResult result) {
            return base.Channel.EndDelete(result);
        }

        /// <summary>
        /// Index 0 holds the delete request that DeleteAsync placed there.
        /// </summary>
        private System.IAsyncResult OnBeginDelete(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SoaDataGridDeleteRequest request = ((SoaDataGridDeleteRequest)(inValues[0]));
            return ((ISoaDataGridService)(this)).BeginDelete(request, callback, asyncState);
        }

        /// <summary>
        /// Wraps the response for SoaDataGridDeleteCompletedEventArgs.
        /// </summary>
        private object[] OnEndDelete(System.IAsyncResult result) {
            SoaDataGridDeleteResponse retVal = ((ISoaDataGridService)(this)).EndDelete(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Raises DeleteCompleted with the result array, error, cancel flag and userState from
        /// InvokeAsync.
        /// </summary>
        private void OnDeleteCompleted(object state) {
            if ((this.DeleteCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.DeleteCompleted(this, new SoaDataGridDeleteCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Null userState overload of DeleteAsync.
        /// </summary>
        public void DeleteAsync(SoaDataGridDeleteRequest request) {
            this.DeleteAsync(request, null);
        }

        /// <summary>
        /// Creates the three Delete delegates when missing, then starts the call without blocking.
        /// </summary>
        public void DeleteAsync(SoaDataGridDeleteRequest request, object userState) {
            if ((this.onBeginDeleteDelegate == null)) {
                this.onBeginDeleteDelegate = new BeginOperationDelegate(this.OnBeginDelete);
            }
            if ((this.onEndDeleteDelegate == null)) {
                this.onEndDeleteDelegate = new EndOperationDelegate(this.OnEndDelete);
            }
            if ((this.onDeleteCompletedDelegate == null)) {
                this.onDeleteCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDeleteCompleted);
            }
            base.InvokeAsync(this.onBeginDeleteDelegate, new object[] {
                        request}, this.onEndDeleteDelegate, this.onDeleteCompletedDelegate, userState);
        }

        /// <summary>
        /// Sent under the operation name Insert.
        /// </summary>
        System.IAsyncResult ISoaDataGridService.BeginInsert(SoaDataGridInsertRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginInsert(request, callback, asyncState);
        }

        /// <summary>
        /// Completes the Insert call and returns its response.
        /// </summary>
        SoaDataGridInsertResponse ISoaDataGridService.EndInsert(System.IAsyncResult result) {
            return base.Channel.EndInsert(result);
        }

        /// <summary>
        /// Takes the insert request from the array InsertAsync built.
        /// </summary>
        private System.IAsyncResult OnBeginInsert(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SoaDataGridInsertRequest request = ((SoaDataGridInsertRequest)(inValues[0]));
            return ((ISoaDataGridService)(this)).BeginInsert(request, callback, asyncState);
        }

        /// <summary>
        /// The insert response is the lone result, read back as results[0].
        /// </summary>
        private object[] OnEndInsert(System.IAsyncResult result) {
            SoaDataGridInsertResponse retVal = ((ISoaDataGridService)(this)).EndInsert(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Raises InsertCompleted only if a handler is attached.
        /// </summary>
        private void OnInsertCompleted(object state) {
            if ((this.InsertCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.InsertCompleted(this, new SoaDataGridInsertCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Starts an Insert call with a null userState.
        /// </summary>
        public void InsertAsync(SoaDataGridInsertRequest request) {
            this.InsertAsync(request, null);
        }

        /// <summary>
        /// Same lazy setup. Completions are reported through InsertCompleted.
        /// </summary>
        public void InsertAsync(SoaDataGridInsertRequest request, object userState) {
            if ((this.onBeginInsertDelegate == null)) {
                this.onBeginInsertDelegate = new BeginOperationDelegate(this.OnBeginInsert);
            }
            if ((this.onEndInsertDelegate == null)) {
                this.onEndInsertDelegate = new EndOperationDelegate(this.OnEndInsert);
            }
            if ((this.onInsertCompletedDelegate == null)) {
                this.onInsertCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnInsertCompleted);
            }
            base.InvokeAsync(this.onBeginInsertDelegate, new object[] {
                        request}, this.onEndInsertDelegate, this.onInsertCompletedDelegate, userState);
        }

        /// <summary>
        /// ClientBase calls this to build base.Channel, so every explicit interface member above
        /// goes through the nested channel class.
        /// </summary>
        protected override ISoaDataGridService CreateChannel() {
            return new SoaDataGridServiceClientChannel(this);
        }

        /// <summary>
        /// Maps each contract method to a BeginInvoke or EndInvoke call keyed by an operation name
        /// string. These strings must match the operation names of ISoaDataGridService.
        /// </summary>
        private class SoaDataGridServiceClientChannel : ChannelBase<ISoaDataGridService>, ISoaDataGridService {

            /// <summary>
            /// Passes the owning client to ChannelBase, which takes its endpoint and underlying
            /// channel from it.
            /// </summary>
            public SoaDataGridServiceClientChannel(System.ServiceModel.ClientBase<ISoaDataGridService> client) :
                    base(client) {
            }

            /// <summary>
            /// The request is the only argument, so the argument array has one slot.
            /// </summary>
            public System.IAsyncResult BeginSelect(SoaDataGridSelectRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("Select", _args, callback, asyncState);
                return _result;
            }

            /// <summary>
            /// An empty argument array is passed because the operation has no out or ref
            /// parameters. EndInvoke's return value is cast to the response type.
            /// </summary>
            public SoaDataGridSelectResponse EndSelect(System.IAsyncResult result) {
                object[] _args = new object[0];
                SoaDataGridSelectResponse _result = ((SoaDataGridSelectResponse)(base.EndInvoke("Select", _args, result)));
                return _result;
            }

            /// <summary>
            /// Same shape as BeginSelect, under the name Group.
            /// </summary>
            public System.IAsyncResult BeginGroup(SoaDataGridGroupRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("Group", _args, callback, asyncState);
                return _result;
            }

            /// <summary>
            /// Casts EndInvoke's result to the group response.
            /// </summary>
            public SoaDataGridGroupResponse EndGroup(System.IAsyncResult result) {
                object[] _args = new object[0];
                SoaDataGridGroupResponse _result = ((SoaDataGridGroupResponse)(base.EndInvoke("Group", _args, result)));
                return _result;
            }

            /// <summary>
            /// Sends the update request as the single argument of Update.
            /// </summary>
            public System.IAsyncResult BeginUpdate(SoaDataGridUpdateRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("Update", _args, callback, asyncState);
                return _result;
            }

            /// <summary>
            /// No out parameters, so the argument array is empty.
            /// </summary>
            public SoaDataGridUpdateResponse EndUpdate(System.IAsyncResult result) {
                object[] _args = new object[0];
                SoaDataGridUpdateResponse _result = ((SoaDataGridUpdateResponse)(base.EndInvoke("Update", _args, result)));
                return _result;
            }

            /// <summary>
            /// A single-argument Delete call.
            /// </summary>
            public System.IAsyncResult BeginDelete(SoaDataGridDeleteRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("Delete", _args, callback, asyncState);
                return _result;
            }

            /// <summary>
            /// Returns the delete response cast from EndInvoke.
            /// </summary>
            public SoaDataGridDeleteResponse EndDelete(System.IAsyncResult result) {
                object[] _args = new object[0];
                SoaDataGridDeleteResponse _result = ((SoaDataGridDeleteResponse)(base.EndInvoke("Delete", _args, result)));
                return _result;
            }

            /// <summary>
            /// A single-argument Insert call.
            /// </summary>
            public System.IAsyncResult BeginInsert(SoaDataGridInsertRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("Insert", _args, callback, asyncState);
                return _result;
            }

            /// <summary>
            /// Returns the insert response cast from EndInvoke.
            /// </summary>
            public SoaDataGridInsertResponse EndInsert(System.IAsyncResult result) {
                object[] _args = new object[0];
                SoaDataGridInsertResponse _result = ((SoaDataGridInsertResponse)(base.EndInvoke("Insert", _args, result)));
                return _result;
            }
        }
    }
}
