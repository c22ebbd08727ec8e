// Stand-in for the maker's web-API library (BriveriaApi): the product registration request. It registers a serial
// number of the local store's product list to an account (collection "registrations") and answers the service's
// result code: 1 registered, 2 registered by another account, 3 already registered by this account, 6 invalid
// serial number.
using System;
using System.Threading.Tasks;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;

namespace BriveriaApi.Api.ProductRegistration
{
    public class RegisterProductApi : ApiRequest
    {
        private readonly string m_SerialNo;
        private readonly string m_CusId;
        private readonly string m_AppVersion;

        public RegisterProductApi(string sn, string cusid, string appVersion)
        {
            m_SerialNo = sn;
            m_CusId = cusid;
            m_AppVersion = appVersion;
        }

        internal override Task<object> Execute()
        {
            if (string.IsNullOrWhiteSpace(m_CusId))
            {
                throw new IncorrectResponseStatusException("Error_No_Login", "No account to register the product to");
            }
            JObject product = StoreProducts.Find(m_SerialNo);
            int result = product == null ? 6 : LocalStore.Update(StoreProducts.RegistrationsName, registrations =>
            {
                string serial = product.Value<string>("serial");
                if (registrations[serial] is JObject registration)
                {
                    return registration.Value<string>("cus_id") == m_CusId ? 3 : 2;
                }
                registrations[serial] = new JObject
                {
                    { "cus_id", m_CusId },
                    { "register_date", DateTime.Now.ToString("yyyy/MM/dd") },
                    { "app_version", m_AppVersion }
                };
                return 1;
            });
            LogWriter.Append(FileLogger3.Module_Account, "RegisterProductApi " + m_SerialNo + ": " + result);
            return Task.FromResult<object>(result);
        }
    }
}
