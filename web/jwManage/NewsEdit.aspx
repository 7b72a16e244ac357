<%@ Page Language="C#" Inherits="NewsEdit, Part007" %>
<html><head><meta charset="utf-8"/><title>编辑新闻通知</title>
<script>
// the editor in the iframe gives its HTML back; the form posts it as content
function inputOK() {
  var w = document.getElementById('editframe').contentWindow;
  if (w && w.getHTML) document.getElementById('EditTxt').value = w.getHTML();
  return true;
}
</script></head>
<body>
<%= PgTxt %>
</body></html>
