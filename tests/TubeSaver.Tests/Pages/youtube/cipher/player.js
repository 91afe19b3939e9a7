var _yt_player={};(function(g){var window=this;
var Xy={rv:function(a){a.reverse()},
sp:function(a,b){a.splice(0,b)},
sw:function(a,b){var c=a[0];a[0]=a[b%a.length];a[b%a.length]=c}};
var Zq=function(a){a=a.split("");Xy.sw(a,3);Xy.rv(a,1);Xy.sp(a,2);return a.join("")};
g.Lk=function(b,c,d){c&&d.set("signature",Zq(c))};
})(_yt_player);
