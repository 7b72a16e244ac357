<%@ Page Language="C#" Inherits="Login, Part004" %>
<html><head><meta charset="utf-8"/><title>图书管理系统登录</title>
<script>
// the school-name suggestions of the data-centre edition: tip/tip.aspx answers "[id]name|[id]name|"
function ShowTip() {
  var x = new XMLHttpRequest();
  x.open('GET', 'tip/tip.aspx?KeyWord=' + encodeURIComponent(document.getElementById('ShowText').value));
  x.onload = function () {
    var t = document.getElementById('ShowTip');
    t.innerHTML = '';
    x.responseText.split('|').forEach(function (n) {
      if (n == '') return;
      var d = document.createElement('div');
      d.textContent = n;
      d.style.cursor = 'pointer';
      d.onclick = function () { document.getElementById('ShowText').value = n; HideTTip(); };
      t.appendChild(d);
    });
    t.style.display = t.innerHTML == '' ? 'none' : '';
  };
  x.send();
}
function HideTTip() { document.getElementById('ShowTip').style.display = 'none'; }
</script></head>
<body>
<%= PgTxt %>
<div><a href="fpassword.aspx">忘记密码</a></div>
</body></html>
