// Stand-in for part 013's client script library (the views' renderer in the browser, not had here):
// the grid view's utilities, served as ComponentArt.Web.UI.Scheduler.client_scripts.A577AB35.js.
// Computes the grid's columns (one per date) and rows (one per RowTime step), then sets the load
// flag window.cart_schedulergridview_utils_loaded that the views' startup script waits for.

// Every date from the start date's day to the end date's day, both included.
window.ComponentArt_SchedulerGridView_Dates = function (startDate, endDate) {
  var dates = [];
  var last = new Date(endDate.getFullYear(), endDate.getMonth(), endDate.getDate());
  for (var i = 0; ; i++) {
    var date = new Date(startDate.getFullYear(), startDate.getMonth(), startDate.getDate() + i);
    if (date > last) { break; }
    dates.push(date);
  }
  return dates;
};

// The start of each row as a time of day (a Date on the first of January 2000), from startTime by
// rowTime steps while before endTime; the times are milliseconds since midnight.
window.ComponentArt_SchedulerGridView_Times = function (startTime, endTime, rowTime) {
  var times = [];
  for (var time = startTime; rowTime > 0 && time < endTime; time += rowTime) {
    times.push(new Date(2000, 0, 1, 0, 0, 0, time));
  }
  return times;
};

window.ComponentArt_SchedulerGridView_IsSameDay = function (a, b) {
  return a.getFullYear() == b.getFullYear() && a.getMonth() == b.getMonth() && a.getDate() == b.getDate();
};

window.cart_schedulergridview_utils_loaded = true;
