using System.Web.Services;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using TalreRix.DAL;
using TalreRix.DALSerializable;
using TalreRix.SharedStorageBLL;

namespace PublicServiceForAgent {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void CheckUpdatesCompletedEventHandler(object sender, CheckUpdatesCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    public delegate void GetAvailableStoragesCompletedEventHandler(object sender, GetAvailableStoragesCompletedEventArgs e);
}
