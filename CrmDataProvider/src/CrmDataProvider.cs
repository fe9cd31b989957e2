using System.Collections.Generic;

namespace CrmDataProvider
{
	/// <summary>
	/// A source of CRM companies (e.g. FreshCRM) for the company picker of the player card.
	/// </summary>
	public interface ICrmDataProvider
	{
		IEnumerable<Company> Companies { get; }

		bool IsBusy { get; }

		void Connect();

		void Refresh();
	}

	public enum PersonTypes
	{
		Individual,
		Institutional
	}

	public class Contact
	{
		public string ContactName { get; set; }
	}

	public class Company
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Address { get; set; }
		public string City { get; set; }
		public string Region { get; set; }
		public string Country { get; set; }
		public string FirstName { get; set; }
		public string MiddleName { get; set; }
		public string LastName { get; set; }
		public string ActivityType { get; set; }
		public string PropertyForm { get; set; }
		public PersonTypes Person { get; set; }
		/// <summary>
		/// The collections have private setters and are created in the constructor, so they are
		/// never null. Callers fill them in place.
		/// </summary>
		public ICollection<string> Phones { get; private set; }
		public ICollection<string> Emails { get; private set; }
		public ICollection<Contact> Contacts { get; private set; }

		public Company()
		{
			Phones = new List<string>();
			Emails = new List<string>();
			Contacts = new List<Contact>();
		}
	}
}
