<%@ Page Language="C#" Inherits="NewsEdit, Part008" %>
<html><head><meta charset="utf-8"/><title>编辑新闻通知</title>
<script>
// the editor in the iframe (../Editor/Editor.htm) hands its HTML over into #EditTxt
function inputOK() {
  document.getElementById('EditTxt').value = document.getElementById('editframe').contentWindow.getHTML();
  return true;
}
</script></head>
<body>
<%= PgTxt %>
</body></html>
