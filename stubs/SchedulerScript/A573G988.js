// Stand-in for part 013's client script library (the views' renderer in the browser, not had here):
// common helpers, served as ComponentArt.Web.UI.client_scripts.A573G988.js.
// Turns a unit the server sends ({Value, Type}, or null) into CSS text, and makes an element.

window.ComponentArt_UnitToCss = function (unit) {
  return unit ? unit.Value + unit.Type : '';
};

window.ComponentArt_AddElement = function (parent, tagName, classNames, text) {
  var element = document.createElement(tagName);
  var names = [];
  for (var i = 0; i < classNames.length; i++) {
    if (classNames[i]) { names.push(classNames[i]); }
  }
  if (names.length) { element.className = names.join(' '); }
  if (text != null) { element.appendChild(document.createTextNode(text)); }
  parent.appendChild(element);
  return element;
};
