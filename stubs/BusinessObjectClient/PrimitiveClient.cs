// Stand-in for the host's business-object client library, which cannot be had here. Its logon
// carries a product token, a licence check: this stand-in refuses every logon, and so answers
// every query or post with an "ERROR:" reply, since no session was ever granted.
using System;

namespace SYSPROWCFServicesClientLibrary40
{
    public enum SYSPROWCFBinding
    {
        basicHttpBinding_SYSPROWCFBinding
    }

    public class SYSPROWCFServicesPrimitiveClient
    {
        private readonly string Address;

        public SYSPROWCFServicesPrimitiveClient(string Address, SYSPROWCFBinding Binding)
        {
            this.Address = Address;
        }

        public string Logon(string Operator, string OperatorPassword, string Company, string CompanyPassword,
                            string Language, string LogLevel, string Instance, string XmlIn)
        {
            throw new Exception("Logon refused: the business-object service at " + Address + " is not available here.");
        }

        public string QueryQuery(string Session, string BusinessObject, string XmlIn)
        {
            return "ERROR:Session '" + Session + "' was never granted; " + BusinessObject + " was not run.";
        }

        public string TransactionPost(string Session, string BusinessObject, string XmlParameters, string XmlIn)
        {
            return "ERROR:Session '" + Session + "' was never granted; " + BusinessObject + " was not posted.";
        }
    }
}
