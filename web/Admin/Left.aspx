<%@ Page Language="C#" Inherits="Left, Part004" %>
<html><head><meta charset="utf-8"/></head>
<body>
<%= PgTxt %>
<div id="menu">
<div class="b"><a href="Main.aspx" target="main">首页</a></div>
<b>流通</b>
<div class="b"><a href="BookOutIn.aspx" target="main">借书还书</a></div>
<div class="b"><a href="BookOutInLX.aspx" target="main">脱机借还</a></div>
<div class="b"><a href="BookOptionRecord.aspx" target="main">借阅记录</a></div>
<div class="b"><a href="redbook.aspx" target="main">超期图书</a></div>
<div class="b"><a href="onebookinfo.aspx" target="main">扫描查询</a></div>
<b>编目</b>
<div class="b"><a href="bookinput.aspx" target="main">图书编目</a></div>
<div class="b"><a href="bookshow.aspx" target="main">馆藏管理</a></div>
<div class="b"><a href="BookInputall.aspx" target="main">批量导入</a></div>
<div class="b"><a href="ReadMARCdata.aspx" target="main">MARC导入</a></div>
<div class="b"><a href="BookGuiSet.aspx" target="main">书柜设置</a></div>
<div class="b"><a href="MakeBarcode2.aspx" target="main">打印条码</a></div>
<b>音像、期刊、阅览、账务</b>
<div class="b"><a href="SVin.aspx" target="main">音像编目</a></div>
<div class="b"><a href="SVout.aspx" target="main">音像借还</a></div>
<div class="b"><a href="SVgl.aspx" target="main">音像管理</a></div>
<div class="b"><a href="qikanin.aspx" target="main">期刊登记</a></div>
<div class="b"><a href="qikanout.aspx" target="main">期刊借还</a></div>
<div class="b"><a href="Yueinout.aspx" target="main">阅览室进出</a></div>
<div class="b"><a href="Yuefind.aspx" target="main">阅览查询</a></div>
<div class="b"><a href="Zwin.aspx" target="main">收支登记</a></div>
<div class="b"><a href="Zwout.aspx" target="main">账目查询</a></div>
<div class="b"><a href="dianzigl.aspx" target="main">电子管理</a></div>
<b>读者</b>
<div class="b"><a href="../Users/JieShuZheng.aspx" target="main">借书证</a></div>
<div class="b"><a href="../Users/StudentInfo.aspx" target="main">新增读者</a></div>
<div class="b"><a href="../Users/Students.aspx" target="main">部门班级</a></div>
<div class="b"><a href="../Users/LjEdit.aspx" target="main">年级</a></div>
<div class="b"><a href="../Users/StudentInputAll.aspx" target="main">批量导入学生</a></div>
<b>统计</b>
<div class="b"><a href="SchCount.aspx" target="main">流通统计</a></div>
<div class="b"><a href="SchCountZh.aspx" target="main">综合统计</a></div>
<div class="b"><a href="SchCountMon.aspx" target="main">月统计</a></div>
<div class="b"><a href="SchCountNow.aspx" target="main">当前统计</a></div>
<div class="b"><a href="SchCountOne.aspx" target="main">读者统计</a></div>
<div class="b"><a href="systemlog.aspx" target="main">系统日志</a></div>
<b>新闻与电子资源</b>
<div class="b"><a href="NewsList.aspx" target="main">新闻</a></div>
<div class="b"><a href="NewsEdit.aspx" target="main">发布新闻</a></div>
<div class="b"><a href="eSourceList.aspx" target="main">电子资源审核</a></div>
<div class="b"><a href="eSourceUp.aspx" target="main">上传电子资源</a></div>
<b>系统</b>
<div class="b"><a href="AdminUser.aspx" target="main">管理员</a></div>
<div class="b"><a href="AdminEdit.aspx?id=<%= Session["userid"] %>" target="main">修改密码</a></div>
<div class="b"><a href="BaseSet.aspx" target="main">基本设置</a></div>
<div class="b"><a href="SystemSet.aspx" target="main">借阅参数</a></div>
<%= OtherMenu %>
<div class="b"><a href="Login.aspx?act=logout&amp;type=1" target="_parent">退出</a></div>
</div>
</body></html>
