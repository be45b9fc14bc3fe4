// Stand-in for part 013's client script library (the views' renderer in the browser, not had here):
// the grid view, served as ComponentArt.Web.UI.Scheduler.client_scripts.A577AB36.js.
// Defines ComponentArt_SchedulerView, the client view that the views' startup script creates, with
// the members that script calls: LoadProperties, Initialize and render. render draws a plain grid
// into the view's element: a header row with a column per date from StartDate to EndDate, and a row
// per RowTime step from StartTime to EndTime, with the CSS classes, sizes and header formats given.
// Appointments, client templates and client events are not drawn or raised. Sets the load flag
// window.cart_schedulergridview_loaded that the startup script waits for.

window.ComponentArt_SchedulerView = function () {
};

// Takes the [name, value] pairs the server writes as members of the view.
ComponentArt_SchedulerView.prototype.LoadProperties = function (properties) {
  for (var i = 0; i < properties.length; i++) {
    this[properties[i][0]] = properties[i][1];
  }
};

ComponentArt_SchedulerView.prototype.Initialize = function () {
  this.Element = document.getElementById(this.ElementID);
};

ComponentArt_SchedulerView.prototype.render = function () {
  var css = ComponentArt_UnitToCss, add = ComponentArt_AddElement;
  var dates = ComponentArt_SchedulerGridView_Dates(this.StartDate, this.EndDate);
  var times = ComponentArt_SchedulerGridView_Times(this.StartTime, this.EndTime, this.RowTime);
  var today = new Date();

  while (this.Element.firstChild) { this.Element.removeChild(this.Element.firstChild); }
  var view = add(this.Element, 'div', [this.CssClass]);
  view.style.width = css(this.Width);
  view.style.height = css(this.Height);
  var grid = add(view, 'table', [this.GridCssClass]);
  grid.cellSpacing = 0;
  grid.style.width = css(this.GridWidth);
  grid.style.height = css(this.GridHeight);

  var header = add(add(grid, 'thead', []), 'tr', [this.ColumnHeaderCssClass]);
  header.style.height = css(this.ColumnHeaderHeight);
  add(header, 'th', [this.RowHeaderCssClass]).style.width = css(this.RowHeaderWidth);
  for (var c = 0; c < dates.length; c++) {
    var isToday = ComponentArt_SchedulerGridView_IsSameDay(dates[c], today);
    var cell = add(header, 'th', [this.ColumnHeaderCellCssClass, isToday ? this.TodayColumnHeaderCellCssClass : null],
      ComponentArt_FormatDate(dates[c], this.ColumnHeaderDateFormat));
    cell.style.width = css(this.ColumnWidth);
  }

  var body = add(grid, 'tbody', []);
  for (var r = 0; r < times.length; r++) {
    var row = add(body, 'tr', [this.RowCssClass]);
    row.style.height = css(this.RowHeight);
    add(row, 'th', [this.RowHeaderCssClass, this.RowHeaderCellCssClass], ComponentArt_FormatDate(times[r], this.RowHeaderTimeFormat));
    for (var d = 0; d < dates.length; d++) {
      var slot = add(row, 'td', [this.ColumnCssClass,
        ComponentArt_SchedulerGridView_IsSameDay(dates[d], today) ? this.TodayColumnCssClass : null]);
      slot.style.paddingLeft = css(this.ColumnPaddingLeft);
      slot.style.paddingRight = css(this.ColumnPaddingRight);
    }
  }
};

window.cart_schedulergridview_loaded = true;
