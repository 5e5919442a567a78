<html>
<head><title>{{lbl_ZZCORP_TITLE}}</title></head>
<body>
<h1>{{lbl_ZZCORP_TITLE}}</h1>
<table border="1">
<tr><th>Package</th><th>Module</th><th>Title</th><th>Status</th><th></th></tr>
{{#Packages}}<tr><td>{{Package}}</td><td>{{Module}}</td><td>{{Title}}</td><td>{{Status}}</td><td><a href="{{lnk_Path}}?lnk_package_do=install&amp;lnk_package={{Package}}&amp;lnk_DbName={{lnk_DbName}}&amp;lnk_MU={{lnk_Module}}&amp;lnk_LOGON_LANG={{LOGON_LANG}}&amp;lnk_ZZLOGON_SSD={{ZZLOGON_SSD}}">Install</a></td></tr>
{{/Packages}}</table>
</body>
</html>
