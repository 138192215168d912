public partial class Controls_LoginRegister {
    
    protected global::System.Web.UI.WebControls.TextBox TextBoxEmail;
    
    protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidatorEmail;
    
    protected global::System.Web.UI.WebControls.TextBox TextBoxPassword;
    
    protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidatorPassword;
    
    protected global::System.Web.UI.WebControls.LinkButton LinkRegister;
    
    protected global::System.Web.UI.WebControls.ImageButton LinkLogin;
    
    protected global::System.Web.UI.WebControls.Literal loginInfo;
    
    protected global::System.Web.UI.WebControls.Panel PanelLogin;
    
    protected global::System.Web.UI.WebControls.LinkButton LinkRegisterCancel;
    
    protected global::System.Web.UI.WebControls.Panel PanelRegister;
}
