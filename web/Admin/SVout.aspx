<%@ Page Language="C#" Inherits="Admin_SVout, Part004" %>
<html><head><meta charset="utf-8"/><title></title></head>
<body>
<form name="form1" method="post" action="?act=find">
借阅证号：<input type="text" name="readcode" value="<%= readcode %>"/>
收藏号：<input type="text" name="schcode"/>
<input type="submit" value="确定"/>
</form>
<%= PgTxt %>
</body></html>
