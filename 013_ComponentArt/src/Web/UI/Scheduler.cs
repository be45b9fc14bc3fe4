namespace ComponentArt.Web.UI {
    using System.Collections.Generic;
    using System.Web.UI.WebControls;

    /// <summary>
    /// The scheduler control (part 013). Its views add themselves to Views when they prerender.
    /// </summary>
    public class Scheduler : WebControl {
        public List<SchedulerViewBase> Views {
            get {
                return _views;
            }
        }

        private List<SchedulerViewBase> _views = new List<SchedulerViewBase>();
    }
}
