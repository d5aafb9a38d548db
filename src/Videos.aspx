<%@ Page Language="C#" Inherits="AspNetDaST.Web.DaSTPage" %>
<script runat="server">
  protected override AspNetDaST.Web.ScopeController ProvideRootController() { return new DetailsPopupController(); }
</script>
