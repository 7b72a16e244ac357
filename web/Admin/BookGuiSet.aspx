<%@ Page Language="C#" Inherits="Admin_BookGuiSet, Part008" %>
<html><head><meta charset="utf-8"/><title>书柜设置</title>
<script>
function TrueDel() { return confirm("确定删除吗？"); }
function addline() {
  var z = document.getElementById("zhs"), n = parseInt(z.value) + 1;
  var r = document.getElementById("maintable").insertRow(-1);
  r.insertCell(-1).innerHTML = "<input type='hidden' name='G" + n + "' id='G" + n + "' value='0'/><input type='text' name='Gname" + n + "' id='Gname" + n + "' value='' class='tCode'/>";
  r.insertCell(-1).innerHTML = "";
  z.value = n;
  document.getElementById("Gname" + n).focus();
  return false;
}
function modi2() { document.forms["form0"].submit(); return false; }
</script>
</head>
<body>
<%= PgTxt %>
</body></html>
