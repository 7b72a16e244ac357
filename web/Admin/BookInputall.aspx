<%@ Page Language="C#" Inherits="BookInputall, Part008" %>
<html><head><meta charset="utf-8"/><title>批量导入</title></head>
<body>
<%= PgTxt %>
</body></html>
