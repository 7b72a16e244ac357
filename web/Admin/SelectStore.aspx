<%@ Page Language="C#" Inherits="SelectStore, Part008" %>
<html><head><meta charset="utf-8"/>
<script>
// a layer is clicked: hand the ticked cabinet and the layer to the page that opened the picker
function sok(c) {
  var g = document.querySelector("input[name=gui]:checked");
  if (!g) { alert("请先选择柜号！"); c.checked = false; return; }
  parent.setStore(g.value, document.getElementById("s" + g.value).innerHTML, c.value);
}
</script>
</head>
<body>
<%= PgTxt %>
</body></html>
