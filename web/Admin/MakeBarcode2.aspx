<%@ Page Language="C#" Inherits="MakeBarcode2, Part008" %>
<html><head><meta charset="utf-8"/><title>打印条码</title>
<script>
// lays the barcodes out hs x ls a page, from the copies the opener handed in (type3=1) or from a start code
function outtodoc() {
  var v = function (id) { return document.getElementById(id); };
  var f = v("sframe").contentWindow.document, hs = parseInt(v("hs").value) || 1, ls = parseInt(v("ls").value) || 1;
  var dwid = parseInt("<%= dwidstring %>", 10), items = [], t = f.getElementById("maintable");
  if (t) {
    for (var i = 1; i < t.rows.length; i++) items.push([t.rows[i].cells[0].innerText, t.rows[i].cells[1].innerText]);
  } else {
    var s = f.getElementById("startStr").value, pages = parseInt(f.getElementById("ts").value) || 1;
    if (!f.getElementById("iszdy1").checked) s = (f.getElementById("type2").value == "1" ? "1" : "0") + "<%= dwidstring %>" + ("00000000" + s).slice(-8);
    var m = /^(.*?)(\d+)$/.exec(s);
    if (!m) { alert("开始数字不对！"); return; }
    for (var k = 0; k < hs * ls * pages; k++) {
      var n = String(parseInt(m[2], 10) + k);
      while (n.length < m[2].length) n = "0" + n;
      items.push([m[1] + n, ""]);
    }
  }
  var h = "";
  for (var k = 0; k < items.length; k++) {
    if (k % (hs * ls) == 0) h += (k > 0 ? "</tr></table>" : "") + "<table style='page-break-after:always;font-size:" + v("fontsize").value + "pt;'><tr>";
    else if (k % ls == 0) h += "</tr><tr>";
    h += "<td>";
    if (v("ptcode").checked) h += "<img src='MakeBarcode.aspx?type=" + v("type").value + "&dwid=" + dwid + "&sTxt=" + encodeURIComponent(items[k][0]) + "'/><br/>";
    if (v("pbookname").checked || v("pbookwz").checked) h += items[k][1];
    h += "</td>";
  }
  v("printdiv").innerHTML = h + (h ? "</tr></table>" : "");
}
</script>
</head>
<body>
<%= PgTxt %>
<div id="printdiv"></div>
</body></html>
