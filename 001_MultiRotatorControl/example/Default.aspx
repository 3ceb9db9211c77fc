<%@ Page Language="C#" %>
<%@ Register TagPrefix="mr" Namespace="MultiRotatorControl" Assembly="MultiRotatorControl" %>
<html>
<body>
<mr:MultiRotator runat="server" DataSource="items.xml" NumberOfItems="3" ShowCaptions="true" CaptionPosition="Bottom" Separator="<hr />" />
</body>
</html>
