<%@ Page Language="C#" Inherits="Users_mybook, Part003" %>
<html><head><meta charset="utf-8"/><title>当前借阅</title></head>
<body>
<form name="form1" method="post" action="mybook.aspx"><input type="text" name="schcode" value="<%= readcode %>"/></form>
<%= PgTxt %>
</body></html>
