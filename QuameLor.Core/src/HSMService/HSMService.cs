namespace QuameLor.Core.HSMService {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public partial class Exception : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string stackTraceField;
        
        private string exceptionMessageField;
        
        private string exceptionTypeField;

        private string messageIdField;
        
        private string stackTraceIdField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string StackTrace {
            get {
                return this.stackTraceField;
            }
            set {
                this.stackTraceField = value;
                this.RaisePropertyChanged("StackTrace");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string ExceptionMessage {
            get {
                return this.exceptionMessageField;
            }
            set {
                this.exceptionMessageField = value;
                this.RaisePropertyChanged("ExceptionMessage");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string ExceptionType {
            get {
                return this.exceptionTypeField;
            }
            set {
                this.exceptionTypeField = value;
                this.RaisePropertyChanged("ExceptionType");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string MessageId {
            get {
                return this.messageIdField;
            }
            set {
                this.messageIdField = value;
                this.RaisePropertyChanged("MessageId");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string StackTraceId {
            get {
                return this.stackTraceIdField;
            }
            set {
                this.stackTraceIdField = value;
                this.RaisePropertyChanged("StackTraceId");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public partial class SignOptions : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string certDNFilterField;
        
        private string certEKUFilterField;
        
        private string timestampingProfileField;
        
        private string certStorageField;
        
        private bool signPDFVisibleField;
        
        private bool signPDFVisibleFieldSpecified;
        
        private PDFVisualLocationInfo pdfVisualLocationField;

        private bool checkCertValidityField;
        
        private bool checkCertValiditySpecified;
        
        private SignatureType signatureTypeField;
        
        private bool signatureTypeFieldSpecified;
        
        private DocType inputDocTypeField;
        
        private bool inputDocTypeFieldSpecified;
        
        private string bKPChain_MainAttributeField;
        
        private string[] customValidationField;
        
        private string preferred_tspField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string CertDNFilter {
            get {
                return this.certDNFilterField;
            }
            set {
                this.certDNFilterField = value;
                this.RaisePropertyChanged("CertDNFilter");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string CertEKUFilter {
            get {
                return this.certEKUFilterField;
            }
            set {
                this.certEKUFilterField = value;
                this.RaisePropertyChanged("CertEKUFilter");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string TimestampingProfile {
            get {
                return this.timestampingProfileField;
            }
            set {
                this.timestampingProfileField = value;
                this.RaisePropertyChanged("TimestampingProfile");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string CertStorage {
            get {
                return this.certStorageField;
            }
            set {
                this.certStorageField = value;
                this.RaisePropertyChanged("CertStorage");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool SignPDFVisible {
            get {
                return this.signPDFVisibleField;
            }
            set {
                this.signPDFVisibleField = value;
                this.RaisePropertyChanged("SignPDFVisible");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SignPDFVisibleSpecified {
            get {
                return this.signPDFVisibleFieldSpecified;
            }
            set {
                this.signPDFVisibleFieldSpecified = value;
                this.RaisePropertyChanged("SignPDFVisibleSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public PDFVisualLocationInfo PDFVisualLocation {
            get {
                return this.pdfVisualLocationField;
            }
            set {
                this.pdfVisualLocationField = value;
                this.RaisePropertyChanged("PDFVisualLocation");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool CheckCertValidity {
            get {
                return this.checkCertValidityField;
            }
            set {
                this.checkCertValidityField = value;
                this.RaisePropertyChanged("CheckCertValidity");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CheckCertValiditySpecified {
            get {
                return this.checkCertValiditySpecified;
            }
            set {
                this.checkCertValiditySpecified = value;
                this.RaisePropertyChanged("CheckCertValiditySpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public SignatureType SignatureType {
            get {
                return this.signatureTypeField;
            }
            set {
                this.signatureTypeField = value;
                this.RaisePropertyChanged("SignatureType");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SignatureTypeSpecified {
            get {
                return this.signatureTypeFieldSpecified;
            }
            set {
                this.signatureTypeFieldSpecified = value;
                this.RaisePropertyChanged("SignatureTypeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public DocType InputDocType {
            get {
                return this.inputDocTypeField;
            }
            set {
                this.inputDocTypeField = value;
                this.RaisePropertyChanged("InputDocType");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InputDocTypeSpecified {
            get {
                return this.inputDocTypeFieldSpecified;
            }
            set {
                this.inputDocTypeFieldSpecified = value;
                this.RaisePropertyChanged("InputDocTypeSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public string BKPChain_MainAttribute {
            get {
                return this.bKPChain_MainAttributeField;
            }
            set {
                this.bKPChain_MainAttributeField = value;
                this.RaisePropertyChanged("BKPChain_MainAttribute");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CustomValidation", Order=10)]
        public string[] CustomValidation {
            get {
                return this.customValidationField;
            }
            set {
                this.customValidationField = value;
                this.RaisePropertyChanged("CustomValidation");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public string Preferred_tsp {
            get {
                return this.preferred_tspField;
            }
            set {
                this.preferred_tspField = value;
                this.RaisePropertyChanged("Preferred_tsp");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public partial class PDFVisualLocationInfo : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string defaultPositionField;
        
        private string pageField;
        
        private string corner1Field;

        private string corner2Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string DefaultPosition {
            get {
                return this.defaultPositionField;
            }
            set {
                this.defaultPositionField = value;
                this.RaisePropertyChanged("DefaultPosition");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Page {
            get {
                return this.pageField;
            }
            set {
                this.pageField = value;
                this.RaisePropertyChanged("Page");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Corner1 {
            get {
                return this.corner1Field;
            }
            set {
                this.corner1Field = value;
                this.RaisePropertyChanged("Corner1");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Corner2 {
            get {
                return this.corner2Field;
            }
            set {
                this.corner2Field = value;
                this.RaisePropertyChanged("Corner2");
            }
        }

        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public enum SignatureType {
        
        /// <remarks/>
        DEFAULT,
        
        /// <remarks/>
        ENVELOPED,
        
        /// <remarks/>
        DETACHED,
        
        /// <remarks/>
        ENCAPSULATE,
        
        /// <remarks/>
        DETACHED_FROM_HASH,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public enum DocType {
        
        /// <remarks/>
        UNKNOWN,
        
        /// <remarks/>
        CMSPKCS7,
        
        /// <remarks/>
        CMSPKCS7Ext,
        
        /// <remarks/>
        PDF,
        
        /// <remarks/>
        XML,
        
        /// <remarks/>
        XML602FORM,
        
        /// <remarks/>
        XMLISDOC,
        
        /// <remarks/>
        ASiC_S_CAdES,
        
        /// <remarks/>
        ASiC_S_XAdES,
        
        /// <remarks/>
        ASiC_S_Tst,
        
        /// <remarks/>
        ASiC_E_CAdES_Tst,
        
        /// <remarks/>
        ASiC_E_XAdES,
        
        /// <remarks/>
        MS_WORD,
        
        /// <remarks/>
        MS_EXCEL,
        
        /// <remarks/>
        MS_PWR_PNT,
        
        /// <remarks/>
        ODF,
        
        /// <remarks/>
        EML,
        
        /// <remarks/>
        MSG,
        
        /// <remarks/>
        CERTIFICATE,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public enum PreserveOperation {
        
        /// <remarks/>
        REGISTER,
        
        /// <remarks/>
        UPDATE,
        
        /// <remarks/>
        UNREGISTER,
        
        /// <remarks/>
        UNKNOWN,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public enum SigValidityCondition {
        
        /// <remarks/>
        ALL,
        
        /// <remarks/>
        AT_LEAST_ONE,
        
        /// <remarks/>
        LAST,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public partial class CertInfo : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string distinguishedNameField;
        
        private string serialNumberField;
        
        private byte[] dataField;
        
        private int statusField;
        
        private bool statusFieldSpecified;
        
        private string statusTextField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string DistinguishedName {
            get {
                return this.distinguishedNameField;
            }
            set {
                this.distinguishedNameField = value;
                this.RaisePropertyChanged("DistinguishedName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string SerialNumber {
            get {
                return this.serialNumberField;
            }
            set {
                this.serialNumberField = value;
                this.RaisePropertyChanged("SerialNumber");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=2)]
        public byte[] Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
                this.RaisePropertyChanged("Data");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public int Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
                this.RaisePropertyChanged("Status");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StatusSpecified {
            get {
                return this.statusFieldSpecified;
            }
            set {
                this.statusFieldSpecified = value;
                this.RaisePropertyChanged("StatusSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string StatusText {
            get {
                return this.statusTextField;
            }
            set {
                this.statusTextField = value;
                this.RaisePropertyChanged("StatusText");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public partial class VerificationResult : object, System.ComponentModel.INotifyPropertyChanged {
        
        private CertInfo certInfoField;
        
        private string result602Field;
        
        private int resultSpecificField;
        
        private DateTime verificationTimeField;
        
        private bool verificationTimeFieldSpecified;
        
        private PAdESProperties pAdESPropertiesField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public CertInfo CertInfo {
            get {
                return this.certInfoField;
            }
            set {
                this.certInfoField = value;
                this.RaisePropertyChanged("CertInfo");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Result602 {
            get {
                return this.result602Field;
            }
            set {
                this.result602Field = value;
                this.RaisePropertyChanged("Result602");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int ResultSpecific {
            get {
                return this.resultSpecificField;
            }
            set {
                this.resultSpecificField = value;
                this.RaisePropertyChanged("ResultSpecific");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public DateTime VerificationTime {
            get {
                return this.verificationTimeField;
            }
            set {
                this.verificationTimeField = value;
                this.RaisePropertyChanged("VerificationTime");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VerificationTimeSpecified {
            get {
                return this.verificationTimeFieldSpecified;
            }
            set {
                this.verificationTimeFieldSpecified = value;
                this.RaisePropertyChanged("VerificationTimeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public PAdESProperties PAdESProperties {
            get {
                return this.pAdESPropertiesField;
            }
            set {
                this.pAdESPropertiesField = value;
                this.RaisePropertyChanged("PAdESProperties");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public partial class PAdESProperties : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string iSOReasonField;
        
        private DateTime dateField;

        private bool dateFieldSpecified;
        
        private string commentField;
        
        private string locationField;
        
        private string contactInfoField;
        
        private byte[] custom_AttributeField;
        
        private byte[] signerImageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string ISOReason {
            get {
                return this.iSOReasonField;
            }
            set {
                this.iSOReasonField = value;
                this.RaisePropertyChanged("ISOReason");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
                this.RaisePropertyChanged("Date");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateSpecified {
            get {
                return this.dateFieldSpecified;
            }
            set {
                this.dateFieldSpecified = value;
                this.RaisePropertyChanged("DateSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
                this.RaisePropertyChanged("Comment");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
                this.RaisePropertyChanged("Location");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string ContactInfo {
            get {
                return this.contactInfoField;
            }
            set {
                this.contactInfoField = value;
                this.RaisePropertyChanged("ContactInfo");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=5)]
        public byte[] Custom_Attribute {
            get {
                return this.custom_AttributeField;
            }
            set {
                this.custom_AttributeField = value;
                this.RaisePropertyChanged("Custom_Attribute");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=6)]
        public byte[] SignerImage {
            get {
                return this.signerImageField;
            }
            set {
                this.signerImageField = value;
                this.RaisePropertyChanged("SignerImage");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public partial class PAdESDocInfo : object, System.ComponentModel.INotifyPropertyChanged {
        
        private byte[] signingDateField;
        
        private bool signingDateFieldSpecified;
        
        private byte[] signerField;
        
        private bool signerFieldSpecified;
        
        private byte[] reasonField;
        
        private bool reasonFieldSpecified;
        
        private byte[] commentField;
        
        private bool commentFieldSpecified;
        
        private byte[] locationField;
        
        private bool locationFieldSpecified;
        
        private byte[] contactInfoField;
        
        private bool contactInfoFieldSpecified;
        
        private byte[] custom_AttributeField;
        
        private bool custom_AttributeFieldSpecified;
        
        private byte[] signerImageField;
        
        private bool signerImageFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=0)]
        public byte[] SigningDate {
            get {
                return this.signingDateField;
            }
            set {
                this.signingDateField = value;
                this.RaisePropertyChanged("SigningDate");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SigningDateSpecified {
            get {
                return this.signingDateFieldSpecified;
            }
            set {
                this.signingDateFieldSpecified = value;
                this.RaisePropertyChanged("SigningDateSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] Signer {
            get {
                return this.signerField;
            }
            set {
                this.signerField = value;
                this.RaisePropertyChanged("Signer");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SignerSpecified {
            get {
                return this.signerFieldSpecified;
            }
            set {
                this.signerFieldSpecified = value;
                this.RaisePropertyChanged("SignerSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=2)]
        public byte[] Reason {
            get {
                return this.reasonField;
            }
            set {
                this.reasonField = value;
                this.RaisePropertyChanged("Reason");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReasonSpecified {
            get {
                return this.reasonFieldSpecified;
            }
            set {
                this.reasonFieldSpecified = value;
                this.RaisePropertyChanged("ReasonSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=3)]
        public byte[] Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
                this.RaisePropertyChanged("Comment");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CommentSpecified {
            get {
                return this.commentFieldSpecified;
            }
            set {
                this.commentFieldSpecified = value;
                this.RaisePropertyChanged("CommentSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=4)]
        public byte[] Location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
                this.RaisePropertyChanged("Location");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LocationSpecified {
            get {
                return this.locationFieldSpecified;
            }
            set {
                this.locationFieldSpecified = value;
                this.RaisePropertyChanged("LocationSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=5)]
        public byte[] ContactInfo {
            get {
                return this.contactInfoField;
            }
            set {
                this.contactInfoField = value;
                this.RaisePropertyChanged("ContactInfo");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ContactInfoSpecified {
            get {
                return this.contactInfoFieldSpecified;
            }
            set {
                this.contactInfoFieldSpecified = value;
                this.RaisePropertyChanged("ContactInfoSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=6)]
        public byte[] Custom_Attribute {
            get {
                return this.custom_AttributeField;
            }
            set {
                this.custom_AttributeField = value;
                this.RaisePropertyChanged("Custom_Attribute");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Custom_AttributeSpecified {
            get {
                return this.custom_AttributeFieldSpecified;
            }
            set {
                this.custom_AttributeFieldSpecified = value;
                this.RaisePropertyChanged("Custom_AttributeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=7)]
        public byte[] SignerImage {
            get {
                return this.signerImageField;
            }
            set {
                this.signerImageField = value;
                this.RaisePropertyChanged("SignerImage");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SignerImageSpecified {
            get {
                return this.signerImageFieldSpecified;
            }
            set {
                this.signerImageFieldSpecified = value;
                this.RaisePropertyChanged("SignerImageSpecified");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public partial class DocsAndHashes : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string iDField;
        
        private byte[] docField;
        
        private string[] hashField;
        
        private string hash_alg_OIDField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
                this.RaisePropertyChanged("ID");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] Doc {
            get {
                return this.docField;
            }
            set {
                this.docField = value;
                this.RaisePropertyChanged("Doc");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Hash", Order=2)]
        public string[] Hash {
            get {
                return this.hashField;
            }
            set {
                this.hashField = value;
                this.RaisePropertyChanged("Hash");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Hash_alg_OID {
            get {
                return this.hash_alg_OIDField;
            }
            set {
                this.hash_alg_OIDField = value;
                this.RaisePropertyChanged("Hash_alg_OID");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public partial class DocInfo : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string dSigPropField;
        
        private XmlDSigProps parsedDSigPropField;
        
        private string pAdESAttributesField;
        
        private PAdESProperties parsedPAdESAttributesField;
        
        private string docTypeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string DSigProp {
            get {
                return this.dSigPropField;
            }
            set {
                this.dSigPropField = value;
                this.RaisePropertyChanged("DSigProp");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public XmlDSigProps ParsedDSigProp {
            get {
                return this.parsedDSigPropField;
            }
            set {
                this.parsedDSigPropField = value;
                this.RaisePropertyChanged("ParsedDSigProp");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string PAdESAttributes {
            get {
                return this.pAdESAttributesField;
            }
            set {
                this.pAdESAttributesField = value;
                this.RaisePropertyChanged("PAdESAttributes");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public PAdESProperties ParsedPAdESAttributes {
            get {
                return this.parsedPAdESAttributesField;
            }
            set {
                this.parsedPAdESAttributesField = value;
                this.RaisePropertyChanged("ParsedPAdESAttributes");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string DocType {
            get {
                return this.docTypeField;
            }
            set {
                this.docTypeField = value;
                this.RaisePropertyChanged("DocType");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public partial class XmlDSigProps : object, System.ComponentModel.INotifyPropertyChanged {
        
        private DateTime sigTimeField;
        
        private bool sigTimeFieldSpecified;
        
        private string mimeTypeField;

        private string encodingField;

        private string commentETSIField;
        
        private string[] commentField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public DateTime SigTime {
            get {
                return this.sigTimeField;
            }
            set {
                this.sigTimeField = value;
                this.RaisePropertyChanged("SigTime");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SigTimeSpecified {
            get {
                return this.sigTimeFieldSpecified;
            }
            set {
                this.sigTimeFieldSpecified = value;
                this.RaisePropertyChanged("SigTimeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string MimeType {
            get {
                return this.mimeTypeField;
            }
            set {
                this.mimeTypeField = value;
                this.RaisePropertyChanged("MimeType");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Encoding {
            get {
                return this.encodingField;
            }
            set {
                this.encodingField = value;
                this.RaisePropertyChanged("Encoding");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string CommentETSI {
            get {
                return this.commentETSIField;
            }
            set {
                this.commentETSIField = value;
                this.RaisePropertyChanged("CommentETSI");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Comment", Order=4)]
        public string[] Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
                this.RaisePropertyChanged("Comment");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://dalvavia.com/lansatro/")]
    public partial class CommonSigProps : object, System.ComponentModel.INotifyPropertyChanged {
        
        private byte[] signingTimeTaggedField;
        
        private bool signingTimeTaggedFieldSpecified;
        
        private byte[] commentTaggedField;
        
        private byte[] cAdESSigTimeField;

        private bool cAdESSigTimeFieldSpecified;

        private byte[] mimeTypeField;
        
        private byte[] encodingField;
        
        private byte[] commentField;
        
        private byte[] commitmentTypeIndicationField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=0)]
        public byte[] SigningTimeTagged {
            get {
                return this.signingTimeTaggedField;
            }
            set {
                this.signingTimeTaggedField = value;
                this.RaisePropertyChanged("SigningTimeTagged");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SigningTimeTaggedSpecified {
            get {
                return this.signingTimeTaggedFieldSpecified;
            }
            set {
                this.signingTimeTaggedFieldSpecified = value;
                this.RaisePropertyChanged("SigningTimeTaggedSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] CommentTagged {
            get {
                return this.commentTaggedField;
            }
            set {
                this.commentTaggedField = value;
                this.RaisePropertyChanged("CommentTagged");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=2)]
        public byte[] CAdESSigTime {
            get {
                return this.cAdESSigTimeField;
            }
            set {
                this.cAdESSigTimeField = value;
                this.RaisePropertyChanged("CAdESSigTime");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CAdESSigTimeSpecified {
            get {
                return this.cAdESSigTimeFieldSpecified;
            }
            set {
                this.cAdESSigTimeFieldSpecified = value;
                this.RaisePropertyChanged("CAdESSigTimeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=3)]
        public byte[] MimeType {
            get {
                return this.mimeTypeField;
            }
            set {
                this.mimeTypeField = value;
                this.RaisePropertyChanged("MimeType");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=4)]
        public byte[] Encoding {
            get {
                return this.encodingField;
            }
            set {
                this.encodingField = value;
                this.RaisePropertyChanged("Encoding");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=5)]
        public byte[] Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
                this.RaisePropertyChanged("Comment");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=6)]
        public byte[] CommitmentTypeIndication {
            get {
                return this.commitmentTypeIndicationField;
            }
            set {
                this.commitmentTypeIndicationField = value;
                this.RaisePropertyChanged("CommitmentTypeIndication");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void CreateCertCompletedEventHandler(object sender, CreateCertCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void CreateCertRequest2CompletedEventHandler(object sender, CreateCertRequest2CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void CreateOrganizationCompletedEventHandler(object sender, CreateOrganizationCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void CreateRenewRequestCompletedEventHandler(object sender, CreateRenewRequestCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void CreateSigningTokenCompletedEventHandler(object sender, CreateSigningTokenCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void DecryptCompletedEventHandler(object sender, DecryptCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void DeleteCertCompletedEventHandler(object sender, DeleteCertCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void EncryptCompletedEventHandler(object sender, EncryptCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void GetCertPropertyCompletedEventHandler(object sender, GetCertPropertyCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void GetCertificateCompletedEventHandler(object sender, GetCertificateCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void GetVersionInfoCompletedEventHandler(object sender, GetVersionInfoCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void ImportCertCompletedEventHandler(object sender, ImportCertCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void ListCerts2CompletedEventHandler(object sender, ListCerts2CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void ListCertsCompletedEventHandler(object sender, ListCertsCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void Preserve_getForUpdateCompletedEventHandler(object sender, Preserve_getForUpdateCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void Preserve_getInfoCompletedEventHandler(object sender, Preserve_getInfoCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void Preserve_registerCompletedEventHandler(object sender, Preserve_registerCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void Preserve_unregisterCompletedEventHandler(object sender, Preserve_unregisterCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void Preserve_updateCompletedEventHandler(object sender, Preserve_updateCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void RenewCertCompletedEventHandler(object sender, RenewCertCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void SealCompletedEventHandler(object sender, SealCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void SealExCompletedEventHandler(object sender, SealExCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void SetCertPropertyCompletedEventHandler(object sender, SetCertPropertyCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void SignHashCompletedEventHandler(object sender, SignHashCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void TimestampCompletedEventHandler(object sender, TimestampCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void ValidateCertificateCompletedEventHandler(object sender, ValidateCertificateCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9221.0")]
    public delegate void ValidateCompletedEventHandler(object sender, ValidateCompletedEventArgs e);
}
