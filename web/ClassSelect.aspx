<%@ Page Language="C#" Inherits="ClassSelect, Part004" %>
<html><head><meta charset="utf-8"/>
<script>
function setClass(code) { var c = parent.document.getElementById("sClass"); if (c) c.value = code; }
</script>
</head>
<body style="font-size:12px;">
<%= PgTxt %>
</body></html>
