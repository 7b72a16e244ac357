<%@ Page Language="C#" Inherits="Admin_UpFile, Part004" %>
<html><head><meta charset="utf-8"/></head>
<body style="margin:0;">
<%= PgTxt %>
<form method="post" enctype="multipart/form-data" action="?act=upfile&type=<%= type %>&id=<%= id %>">
<input type="hidden" name="id" value="<%= id %>"/><input type="hidden" name="type" value="<%= type %>"/>
<input type="file" name="file1"/><input type="submit" value="上传"/>
</form>
</body></html>
