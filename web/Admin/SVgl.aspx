<%@ Page Language="C#" Inherits="Admin_SVgl, Part008" %>
<html><head><meta charset="utf-8"/><title></title>
<script>
function trim(s){return String(s).replace(/^\s+|\s+$/g,"");}
function getbookinfo(a,b){var f=document.getElementsByName("isbn")[0];document.getElementById("bookiframe").src="InfoFromWeb.aspx?type="+a+"&isbn="+(f?f.value:"");}
</script></head>
<body>
<%= PgTxt %>
</body></html>
