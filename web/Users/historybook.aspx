<%@ Page Language="C#" Inherits="Users_historybook, Part003" %>
<html><head><meta charset="utf-8"/><title>借阅历史</title></head>
<body>
<%= PgTxt %>
</body></html>
