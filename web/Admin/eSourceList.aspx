<%@ Page Language="C#" Inherits="Users_eSourceList, Part008" %>
<html><head><meta charset="utf-8"/><title>电子资料管理</title></head>
<body>
<%= PgTxt %>
</body></html>
