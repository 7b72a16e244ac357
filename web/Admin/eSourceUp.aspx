<%@ Page Language="C#" Inherits="Users_eSourceUp, Part008" %>
<html><head><meta charset="utf-8"/><title>上传电子资源</title></head>
<body>
<div class="upath">您的位置： <a href='Main.aspx'>首页</a> >> <a href='eSourceList.aspx'>电子资料管理</a> >> <a href='eSourceUp.aspx'>上传电子资源</a></div>
<%= PgTxt %>
<form method="post" enctype="multipart/form-data" action="?act=save&amp;id=<%= id %>">
<div>标题：<input type="text" name="title" value="<%= HttpUtility.HtmlAttributeEncode(Title) %>" style="width:500px"/></div>
<div>分类：<input type="text" name="sClass" value="<%= HttpUtility.HtmlAttributeEncode(sClass) %>"/></div>
<div>简介：<br/><textarea name="content" rows="8" cols="80"><%= HttpUtility.HtmlEncode(Content) %></textarea></div>
<div>封面图片：<input type="file" name="pic"/></div>
<div>附件：<input type="file" name="file1"/><br/><input type="file" name="file2"/><br/><input type="file" name="file3"/></div>
<%= OldPicAddFiles %>
<div style="clear:both"><input type="submit" value="保存"/></div>
</form>
</body></html>
