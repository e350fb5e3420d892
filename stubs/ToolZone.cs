// Stand-in for System.Web.UI.WebControls.WebParts.ToolZone, which Mono's System.Web lacks.
// Language leaves the text of controls inside a ToolZone alone; no page here holds one.
public class ToolZone : System.Web.UI.Control
{
}
