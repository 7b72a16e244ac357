<%@ Page Language="C#" Inherits="Admin_onebookinfo, Part008" %>
<html><head><meta charset="utf-8"/><title>快速扫描</title>
<script>
function checkcode() {
  var c = document.forms['form1'].elements['schcode'];
  c.value = c.value.replace(/^\s+|\s+$/g, '');
  return c.value != '';
}
window.onload = function () { document.forms['form1'].elements['schcode'].focus(); };
</script></head>
<body>
<%= PgTxt %>
</body></html>
