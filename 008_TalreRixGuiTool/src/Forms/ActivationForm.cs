using System;
using System.Windows.Forms;
using CloudBLL.BLL;
using TalreRix.GuiTool.Ums;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Ums;

namespace TalreRix.GuiTool.Forms
{
    /// <summary>
    /// Activates the agent with the e-mail and password of an account at the authentication
    /// service the agent's settings name.
    /// </summary>
    public partial class ActivationForm : Form
    {
        private IServiceManager ServiceWrapper;

        public ActivationForm(IServiceManager service)
        {
            InitializeComponent();
            this.ServiceWrapper = service;
            this.buttonOK.Click += new EventHandler(buttonOK_Click);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            string error = Activate(this.textEmail.Text, this.textPassword.Text);
            if (!string.IsNullOrEmpty(error))
            {
                MsgBox.ShowError(this, error);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The agent id the service returns and the credentials go to the agent's settings, where
        /// the agent reads them. Returns the error to show; empty when activated.
        /// </summary>
        internal string Activate(string email, string password)
        {
            SdfCommunicator sdfCommunicator = new SdfCommunicator(ServiceWrapper);
            string authServiceUrl;
            try
            {
                authServiceUrl = (string)sdfCommunicator.GetOption((int)SdfCommunicator.Options.AuthServiceUrl);
            }
            catch (InvalidOperationException ex)
            {
                return ex.Message;
            }
            IAuthService authService = new ServiceFactory().CreateAuthService(authServiceUrl);
            GuidMethodResult result = authService.Activate(email, password);
            if (result.Type == ResultType.Failure)
                return UmsResultManager.GetShortErrorMessage(result.FailReason);

            ServiceWrapper.SetOption((int)SdfCommunicator.Options.Login, email);
            ServiceWrapper.SetOption((int)SdfCommunicator.Options.Password, password);
            return ServiceWrapper.SetOption((int)SdfCommunicator.Options.AgentId, result.ID.ToString()).Error;
        }
    }
}
