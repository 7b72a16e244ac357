<%@ Page Language="C#" Inherits="System_SchoolList, Part007" %>
<html><head><meta charset="utf-8"/><title></title></head>
<body>
<%= PgTxt %>
</body></html>
