// Stand-in for part 013's client script library (the views' renderer in the browser, not had here):
// date and time formatting, served as ComponentArt.Web.UI.client_scripts.A573P290.js.
// Formats a script Date by a .NET-style custom format such as "ddd M/d" or "h:mm"; text in single
// quotes is copied as it is.

window.ComponentArt_DayNames = ['Sunday', 'Monday', 'Tuesday', 'Wednesday', 'Thursday', 'Friday', 'Saturday'];
window.ComponentArt_MonthNames = ['January', 'February', 'March', 'April', 'May', 'June', 'July', 'August',
  'September', 'October', 'November', 'December'];

window.ComponentArt_FormatDate = function (date, format) {
  function two(n) { return (n < 10 ? '0' : '') + n; }
  var hours12 = date.getHours() % 12 || 12;
  var tokens = {
    dddd: ComponentArt_DayNames[date.getDay()], ddd: ComponentArt_DayNames[date.getDay()].substr(0, 3),
    dd: two(date.getDate()), d: date.getDate(),
    MMMM: ComponentArt_MonthNames[date.getMonth()], MMM: ComponentArt_MonthNames[date.getMonth()].substr(0, 3),
    MM: two(date.getMonth() + 1), M: date.getMonth() + 1,
    yyyy: date.getFullYear(), yy: two(date.getFullYear() % 100),
    HH: two(date.getHours()), H: date.getHours(), hh: two(hours12), h: hours12,
    mm: two(date.getMinutes()), m: date.getMinutes(), ss: two(date.getSeconds()), s: date.getSeconds(),
    tt: date.getHours() < 12 ? 'AM' : 'PM', t: date.getHours() < 12 ? 'A' : 'P'
  };
  return format.replace(/'[^']*'|dddd|ddd|dd|d|MMMM|MMM|MM|M|yyyy|yy|HH|H|hh|h|mm|m|ss|s|tt|t/g, function (token) {
    return token.charAt(0) == "'" ? token.substr(1, token.length - 2) : String(tokens[token]);
  });
};
