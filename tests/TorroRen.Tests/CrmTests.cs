/*
 * Checks a CRM data provider against a local HTTP API. A successful refresh fills Companies in a
 * fixed order, with addresses, contacts, phones and emails. A rejected login raises a WebException
 * and leaves the list empty.
 */
using System.Linq;
using System.Net;
using CrmDataProvider;
using FreshCrmData;
using Xunit;

// Against the FreshCRM stand-in (stubs/crm, 127.0.0.1:18083, accounts and companies in companies.json).
public class CrmTests
{
	const string Url = "http://127.0.0.1:18083/api/";

	[Fact]
	public void RefreshLoadsCompaniesAndNamesDuplicatesAndBlanksById ()
	{
		var crm = new FreshCrmDataProvider ("cms", "cms", Url);
		crm.Refresh ();
		crm.Connect ();

		// Two companies sharing a name each get "_ID:" and their id appended. A company with no
		// name shows only "ID:" and its id, as for 15.
		Assert.Equal (new [] { "Кофейня «Зерно»", "Фитнес-клуб «Атлет»_ID:9", "Фитнес-клуб «Атлет»_ID:12", "ID:15", "Салон красоты «Лотос»" },
			crm.Companies.Select (x => x.Name));
		var zerno = crm.Companies.First ();
		Assert.Equal (7, zerno.Id);
		Assert.Equal ("ул. Тверская, 7", zerno.Address);
		Assert.Equal (PersonTypes.Institutional, zerno.Person);
		Assert.Equal (new [] { "Анна Смирнова", "Олег Иванов" }, zerno.Contacts.Select (x => x.ContactName));
		Assert.Equal (new [] { "+7 495 123-45-67" }, zerno.Phones);
		Assert.Equal (new [] { "anna@zerno.example" }, zerno.Emails);
		Assert.Equal (PersonTypes.Individual, crm.Companies.Single (x => x.Id == 15).Person);
		Assert.False (crm.IsBusy);
	}

	[Fact]
	public void WrongPasswordThrowsAndLeavesTheListEmpty ()
	{
		var crm = new FreshCrmDataProvider ("cms", "wrong", Url);

		var error = Assert.Throws<WebException> (() => crm.Refresh ());

		// The 401 status is read from the response carried by the exception.
		Assert.Equal (HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
		Assert.Empty (crm.Companies);
	}
}
