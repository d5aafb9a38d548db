using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using AspNetDaST.Web;

public class RootController : ScopeController
{
    public override string ProvideTemplate()
    {
        return Utils.LoadTemplate("RootTemplate.htm");
    }

    public override void InitializeModel(ControllerModelBuilder model)
    {
        model.Select("Selector").SetController(new NodeSelector());

        model.SetDataBind(delegate()
            {
                this.ControlPath.Fwd("Selector").Scope.Params.Set("Path", "./*[1]");
            });
    }
}
