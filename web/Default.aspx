<%@ Page Language="C#" %>
<%@ Register Assembly="Telsalin.Bridge" Namespace="Tutorial" TagPrefix="tutorial" %>
<%@ Register Assembly="Telsalin.Bridge" Namespace="DalvaTia" TagPrefix="temp" %>
<html>
<body>
  <form id="form" runat="server">
    <tutorial:index ID="tutorial" runat="server" />
    <temp:TemperatureConverterCtl2 ID="celsius" runat="server" />
    <temp:TemperatureConverterCtl3 ID="fahrenheit" runat="server" />
    <input type="text" name="celsius" value="100" />
    <input type="submit" value="Convert" />
  </form>
</body>
</html>
