/*
 * Loads the company list from a CRM web service and keeps it as local Company objects. Connect and
 * Refresh clear the cached list, then RefreshCompanies fetches JSON synchronously through the
 * shared WebClient. FillCompaniesFromJson parses the JSON into the nested internal classes, makes
 * repeated or empty names distinct, and hands each record to GetCompany, which builds a Company.
 * DownloaderDownloadStringCompleted repeats that parsing for an asynchronous completion. IsBusy is
 * true while a fetch runs, and Companies gives a read-only view of the cache.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using CrmDataProvider;
using Newtonsoft.Json;

#endregion

namespace FreshCrmData
{
    public class FreshCrmDataProvider : ICrmDataProvider
    {
        /// <summary>
        /// One WebClient serves every request; the constructor sets its credentials and encoding
        /// once.
        /// </summary>
        private readonly WebClient _downloader;
        /// <summary>
        /// This cache is filled by both parsing paths and emptied by Refresh; Companies exposes it.
        /// </summary>
        private readonly List<Company> _companies;
        /// <summary>
        /// An OData-style query: $expand asks the service to embed each company's contacts, phones
        /// and emails, so one request returns everything GetCompany reads.
        /// </summary>
        private const string CompaniesSuffix = @"companies?$expand=contacts,phones,emails";
        private const string CompaniesShortSuffix = @"companies?$expand=contacts,phones,emails?$select=id,name";
        private const string FullCompanyInfoSuffix = @"companies?$expand=contacts,phones,emails?$expand=contacts,phones,emails&$filter=id eq ";

        public String ApiId { get; set; }
        public String ApiPassword { get; set; }
        public Uri BaseFreshCrmUrl { get; set; }


        /// <summary>
        /// The internal classes mirror the JSON the service returns, and their lowercase property
        /// names match its keys.
        /// </summary>
        internal class FreshCrmPhone
        {
            public int id { get; set; }
            public int company_id { get; set; }
            public int contact_id { get; set; }
            public string phone { get; set; }
            public string descr { get; set; }
        }

        internal class Phones
        {
            public List<FreshCrmPhone> results { get; set; }

            /// <summary>
            /// The list starts empty, and the parser runs with NullValueHandling.Ignore, so a
            /// missing or null "results" still leaves an empty list and GetCompany's loops need no
            /// null checks.
            /// </summary>
            public Phones()
            {
                results = new List<FreshCrmPhone>();
            }
        }

        internal class FreshCrmContact
        {
            public int id { get; set; }
            public int company_id { get; set; }
            public string name { get; set; }
            public string first_name { get; set; }
            public string middle_name { get; set; }
            public string last_name { get; set; }
            public string post { get; set; }
            /// <summary>
            /// Typed as object so that any JSON value, such as a number, string or nested object,
            /// deserializes without error.
            /// </summary>
            public object status_id { get; set; }
            public object note { get; set; }
        }

        internal class Contacts
        {
            public List<FreshCrmContact> results { get; set; }

            public Contacts()
            {
                results = new List<FreshCrmContact>();
            }
        }

        internal class FreshCrmEmail
        {
            public int id { get; set; }
            public int company_id { get; set; }
            public int contact_id { get; set; }
            public string email { get; set; }
        }

        internal class Emails
        {
            public List<FreshCrmEmail> results { get; set; }

            public Emails()
            {
                results = new List<FreshCrmEmail>();
            }
        }

        internal class FreshCrmCompany
        {
            public Phones phones { get; set; }
            public Contacts contacts { get; set; }
            public Emails emails { get; set; }
            public int id { get; set; }
            public string name { get; set; }
            public string address { get; set; }
            public string created { get; set; }
            public string city { get; set; }
            public string region { get; set; }
            public string country { get; set; }
            public string activity_type { get; set; }
            public string property_form { get; set; }
            public int type_id { get; set; }
            public string created_by { get; set; }
            public string info_source { get; set; }
            public int group_id { get; set; }
            public string first_name { get; set; }
            public string middle_name { get; set; }
            public string last_name { get; set; }
            public string url { get; set; }
            public int user_id { get; set; }
            public int person { get; set; }
            public string note { get; set; }
            public object external_code { get; set; }

            /// <summary>
            /// This constructor gives the same guarantee one level up: the phones, contacts and
            /// emails wrappers exist even when the JSON omits them.
            /// </summary>
            public FreshCrmCompany()
            {
                phones = new Phones();
                contacts = new Contacts();
                emails = new Emails();
            }
        }

        /// <summary>
        /// The response envelope has the shape {"d": {"results": [...]}}; RootObject holds d, and d
        /// holds the company array.
        /// </summary>
        internal class D
        {
            public List<FreshCrmCompany> results { get; set; }
            
        }
        internal class RootObject
        {
            public D d { get; set; }
        }

        /// <summary>
        /// Copies one parsed record into a Company. A person value of 1 becomes Institutional, and
        /// any other value, including 0 when the key is absent, becomes Individual. Only the phone
        /// text, the email text and each contact's name are carried over.
        /// </summary>
        internal Company GetCompany(FreshCrmCompany company)
        {
            var newCompany = new Company
                                 {
                                     ActivityType = company.activity_type,
                                     Address = company.address,
                                     City = company.city,
                                     Country = company.country,
                                     FirstName = company.first_name,
                                     LastName = company.last_name,
                                     MiddleName = company.middle_name,
                                     Name = company.name,
                                     Person = company.person == 1 ? PersonTypes.Institutional : PersonTypes.Individual,
                                     PropertyForm = company.property_form,
                                     Region = company.region,
                                     Id = company.id
                                 };
            foreach (var phone in company.phones.results)
            {
                newCompany.Phones.Add(phone.phone);
            }
            foreach (var email in company.emails.results)
            {
                newCompany.Emails.Add(email.email);
            }
            foreach (var contact in company.contacts.results)
            {
                newCompany.Contacts.Add(new Contact {ContactName = contact.name});
            }

            return newCompany;
        }

        /// <summary>
        /// Blocks until the whole response has downloaded; IsBusy stays true for that span.
        /// </summary>
        private void RefreshCompanies()
        {
            IsBusy = true;
            // BaseFreshCrmUrl ends with a slash (see the constructor), so "companies" is resolved
            // below the whole base path.
            var uri = new Uri(BaseFreshCrmUrl, CompaniesSuffix);
            var result = _downloader.DownloadString(uri);


            FillCompaniesFromJson(result);
            IsBusy = false;

        }

        /// <summary>
        /// Makes names distinct before mapping. For example, two companies both named "Acme" with
        /// ids 5 and 7 become "Acme_ID:5" and "Acme_ID:7", and a company with id 12 and no name
        /// becomes "ID:12".
        /// </summary>
        private void FillCompaniesFromJson(String result)
        {
            var settings = new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore};
            var findedCompanies = JsonConvert.DeserializeObject<RootObject>(result, settings);
            if (findedCompanies != null)
            {
                // Grouping uses exact string equality, so "Acme" and "acme" are not treated as
                // duplicates; several null names do form one group.
                var duplicates = (from company in findedCompanies.d.results
                                  group company by company.name
                                      into g
                                      where g.Count() > 1
                                      select g).ToList();
                foreach (var group in duplicates)
                {

                    foreach (var company in group)
                    {
                        // Empty or null names are skipped here and receive the plain "ID:n" form
                        // in the next loop.
                        if (!String.IsNullOrEmpty(company.name))
                            company.name = String.Format("{0}_ID:{1}", company.name, company.id);
                    }
                }
                foreach (var freshCrmCompany in findedCompanies.d.results)
                {
                    if (String.IsNullOrEmpty(freshCrmCompany.name))
                    {
                        freshCrmCompany.name = String.Format("ID:{0}", freshCrmCompany.id);
                    }
                    // Companies are appended in the order the service listed them.
                    _companies.Add(GetCompany(freshCrmCompany));
                }
            }
        }

        /// <summary>
        /// Handles an asynchronous download with the same steps as FillCompaniesFromJson, but only
        /// when the download was neither cancelled nor failed; otherwise the cache is left as it
        /// was. In every case it clears IsBusy and unsubscribes itself, so each subscription
        /// handles exactly one completion.
        /// </summary>
        private void DownloaderDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (!e.Cancelled && (e.Error == null))
            {
                var result = (e.Result);
                var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                var findedCompanies = JsonConvert.DeserializeObject<RootObject>(result, settings);
                if (findedCompanies != null)
                {
                    var duplicates = (from company in findedCompanies.d.results
                                      group company by company.name
                                          into g
                                          where g.Count() > 1
                                          select g).ToList();
                    foreach (var group in duplicates)
                    {

                        foreach (var company in group)
                        {
                            if (!String.IsNullOrEmpty(company.name))
                                company.name = String.Format("{0}_ID:{1}", company.name, company.id);
                        }
                    }
                    foreach (var freshCrmCompany in findedCompanies.d.results)
                    {
                        if(String.IsNullOrEmpty(freshCrmCompany.name))
                        {
                            freshCrmCompany.name = String.Format("ID:{0}", freshCrmCompany.id);
                        }
                        _companies.Add(GetCompany(freshCrmCompany));

                    }
                }
            }
            IsBusy = false;
            _downloader.DownloadStringCompleted -= DownloaderDownloadStringCompleted;
        }

        /// <summary>
        /// IsBusy is set here and then set and cleared again inside RefreshCompanies, so it is
        /// false again once Connect returns normally.
        /// </summary>
        public void Connect()
        {
            IsBusy = true;


            Refresh();
        }

        public IEnumerable<Company> Companies
        {
            // AsReadOnly wraps the live list rather than a snapshot, so a later Refresh changes
            // what an earlier caller's reference shows, while callers still cannot add or remove
            // items.
            get { return _companies.AsReadOnly(); }
            private set { }
        }

        public bool IsBusy { get; private set; }

        public void Refresh()
        {
            // Clearing first makes a refresh replace the cache, so records from earlier fetches do
            // not accumulate.
            _companies.Clear();
            RefreshCompanies();
        }


        /// <summary>
        /// freshCrmUrl must be non-null and absolute, because EndsWith and the Uri constructor are
        /// called on it directly.
        /// </summary>
        public FreshCrmDataProvider(String id, String password, String freshCrmUrl)
        {
            ApiId = id;
            ApiPassword = password;
            // A base without a trailing slash would lose its last segment when "companies" is resolved.
            BaseFreshCrmUrl = new System.Uri(freshCrmUrl.EndsWith("/") ? freshCrmUrl : freshCrmUrl + "/");
            _downloader = new WebClient();
            // These credentials are sent with every request this WebClient makes.
            _downloader.Credentials = new NetworkCredential(ApiId, ApiPassword);
            // Sets the encoding WebClient uses to turn downloaded bytes into the JSON string, so
            // non-ASCII names come through intact.
            _downloader.Encoding = Encoding.UTF8;
            _companies = new List<Company>();
        }
    }

}
