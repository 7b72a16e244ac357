<%@ Page Language="C#" Inherits="Login, Part006" %>
<html><head><meta charset="utf-8"/><title>图书管理系统注册</title>
<script>
// provinces and their cities for the region pickers; the region sent is province + city
var Cities = {
  '北京市': [], '天津市': [], '上海市': [], '重庆市': [],
  '河北省': ['石家庄市', '唐山市', '保定市', '邯郸市'], '山西省': ['太原市', '大同市', '运城市'],
  '内蒙古自治区': ['呼和浩特市', '包头市', '赤峰市'], '辽宁省': ['沈阳市', '大连市', '鞍山市'],
  '吉林省': ['长春市', '吉林市'], '黑龙江省': ['哈尔滨市', '齐齐哈尔市', '大庆市'],
  '江苏省': ['南京市', '苏州市', '无锡市', '徐州市'], '浙江省': ['杭州市', '宁波市', '温州市'],
  '安徽省': ['合肥市', '芜湖市', '蚌埠市'], '福建省': ['福州市', '厦门市', '泉州市'],
  '江西省': ['南昌市', '赣州市', '九江市'], '山东省': ['济南市', '青岛市', '烟台市', '潍坊市'],
  '河南省': ['郑州市', '洛阳市', '开封市', '南阳市'], '湖北省': ['武汉市', '宜昌市', '襄阳市'],
  '湖南省': ['长沙市', '株洲市', '衡阳市'], '广东省': ['广州市', '深圳市', '珠海市', '佛山市'],
  '广西壮族自治区': ['南宁市', '柳州市', '桂林市'], '海南省': ['海口市', '三亚市'],
  '四川省': ['成都市', '绵阳市', '南充市'], '贵州省': ['贵阳市', '遵义市'], '云南省': ['昆明市', '大理市', '曲靖市'],
  '西藏自治区': ['拉萨市'], '陕西省': ['西安市', '宝鸡市', '咸阳市'], '甘肃省': ['兰州市', '天水市'],
  '青海省': ['西宁市'], '宁夏回族自治区': ['银川市'], '新疆维吾尔自治区': ['乌鲁木齐市', '喀什市'],
  '香港特别行政区': [], '澳门特别行政区': [], '台湾省': ['台北市', '高雄市']
};
function BindProvince() {
  var p = document.getElementById('ddlProvince');
  p.options.length = 0;
  p.options.add(new Option('省份', ''));
  for (var n in Cities) p.options.add(new Option(n, n));
}
function selectMoreCity(p) {
  var c = document.getElementById('ddlCity');
  c.options.length = 0;
  c.options.add(new Option('城市', ''));
  (Cities[p.value] || []).forEach(function (n) { c.options.add(new Option(n, n)); });
}
function check() {
  document.getElementById('diqu').value = document.getElementById('ddlProvince').value + document.getElementById('ddlCity').value;
  return true;
}
</script></head>
<body>
<%= PgTxt %>
</body></html>
