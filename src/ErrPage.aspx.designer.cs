// The controls of ErrPage.aspx that ErrPage uses.

public partial class ErrPage
{
    protected global::System.Web.UI.WebControls.Label lblShowMessage;
}
