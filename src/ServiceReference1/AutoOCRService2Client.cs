/*
 * Client side of the OCR service contract. JobResult carries a job ID string and an error text,
 * EngineSettings a settings name and description, and JobEnum and JobEnumFilter have no members.
 * AutoOCRService2Client forwards each call unchanged to the IAutoOCRService2 channel and returns
 * the service's reply as is. The endpoint is chosen by name from the application's configuration
 * when the client is built.
 */
namespace AutoOCRCSCL.ServiceReference1 {
    [System.Runtime.Serialization.DataContractAttribute(Name="JobResult", Namespace="http://schemas.datacontract.org/2004/07/AutoOCRCSCL.ServiceReference1")]
    public partial class JobResult {
        
        /// <summary>
        /// Only members marked DataMember take part in data-contract serialization, so these two
        /// properties are all that cross the wire.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string JobGuid { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Errors { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="EngineSettings", Namespace="http://schemas.datacontract.org/2004/07/AutoOCRCSCL.ServiceReference1")]
    public partial class EngineSettings {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SettingsName { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="JobEnum", Namespace="http://schemas.datacontract.org/2004/07/AutoOCRCSCL.ServiceReference1")]
    public partial class JobEnum {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="JobEnumFilter", Namespace="http://schemas.datacontract.org/2004/07/AutoOCRCSCL.ServiceReference1")]
    public partial class JobEnumFilter {
    }
    
    public partial class AutoOCRService2Client : System.ServiceModel.ClientBase<AutoOCRCSCL.ServiceReference1.IAutoOCRService2> {
        
        /// <summary>
        /// The name selects an endpoint in the application's configuration; ClientBase throws when
        /// none matches.
        /// </summary>
        public AutoOCRService2Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// Sends the whole input file as one byte array, together with its extension, a settings
        /// name, a page limit, the wanted output extensions and a label.
        /// </summary>
        public AutoOCRCSCL.ServiceReference1.JobResult UploadJobEx3(string ext, string settingsName, int maxPage, string outExts, string label, byte[] data) {
            return base.Channel.UploadJobEx3(ext, settingsName, maxPage, outExts, label, data);
        }
        
        public int GetStatus(string jobID) {
            return base.Channel.GetStatus(jobID);
        }
        
        public AutoOCRCSCL.ServiceReference1.JobResult GetJob(string jobID) {
            return base.Channel.GetJob(jobID);
        }
        
        /// <summary>
        /// index picks which output of the job to fetch, and removeFile is passed on to the service
        /// unchanged.
        /// </summary>
        public byte[] DownloadResult(string jobID, int index, bool removeFile) {
            return base.Channel.DownloadResult(jobID, index, removeFile);
        }
        
        /// <summary>
        /// Returns the named engine settings the service offers.
        /// </summary>
        public AutoOCRCSCL.ServiceReference1.EngineSettings[] GetSettingsCollection() {
            return base.Channel.GetSettingsCollection();
        }
        
        public string GetServerVersion() {
            return base.Channel.GetServerVersion();
        }
    }
}
