/*
 * Exercises the portal's profile operations in EB and AppProvider: addresses, contacts,
 * preferences, consent, emergency contacts, personal data, societies, interests, ballot,
 * education, chapters, employers, committees and referrals. The constructor starts the host and
 * stores the customer code lists, and each test then saves its customer with the Customer helper.
 * Demographic adds a subcode and creates its code the first time that code is seen, so a test can
 * seed several subcodes of one code. Checked and Prop read results that come back untyped: Checked
 * gives the values marked as checked in an option list, and Prop reads a property through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVROLIN.Data;
using TIMSS.API.ApplicationInfo;
using TIMSS.API.CommitteeInfo;
using TIMSS.API.CustomerInfo;
using VendorStandIn;
using Xunit;
using EB = EVROLIN.Business.BusinessLayer;
using SELECTOPTION = Shopping.Data.DataObjects.SELECTOPTION;

namespace Tests
{
    /// <summary>Portal profile jobs (J17-J25), each on a customer stored in the vendor stand-in.</summary>
    public class ProfileTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this setup runs again before every one.
        /// </summary>
        public ProfileTests()
        {
            Host.Begin();
            Data.CustomerCodes();
        }

        /// <summary>
        /// Saves a customer with the given id and label name; set lets a test add committee
        /// positions, or class and status fields, before the save.
        /// </summary>
        static ICustomer Customer(string id, string label = "Pat Lee", Action<ICustomer> set = null)
        {
            var customers = Data.Collection<ICustomers>("Customers");
            var c = customers.AddNew();
            c.MasterCustomerId = id; c.FirstName = "Pat"; c.LastName = "Lee"; c.LabelName = label;
            set?.Invoke(c);
            customers.Save();
            return c;
        }

        /// <summary>
        /// Filters the application codes by this code name and adds the code only when none is
        /// found, so repeated calls for one code add subcodes without duplicating the code.
        /// </summary>
        static void Demographic(string code, string subcode, string option1 = null)
        {
            var known = Data.Collection<IApplicationCodes>("ApplicationCodes");
            known.Filter.Add("Code", code);
            known.Fill();
            if (known.Count == 0) Data.AppCode("CUS", "DEMOGRAPHIC", code, code);
            Data.SubCode("CUS", "DEMOGRAPHIC", code, subcode, subcode, option1);
        }

        /// <summary>
        /// Joins the VALUE of each option whose SELECTED is "checked", in list order, with commas,
        /// for example AGU,GSA.
        /// </summary>
        static string Checked(AppProvider.Response r) => string.Join(",", ((List<SELECTOPTION>)r.Data).Where(o => o.SELECTED == "checked").Select(o => o.VALUE));

        /// <summary>
        /// Reads a public property by name through reflection, for result rows that are returned as
        /// object.
        /// </summary>
        static object Prop(object o, string name) => o.GetType().GetProperty(name).GetValue(o);

        [Fact]
        public void AddressesAreAddedMadeDefaultEditedAndRemoved()
        {
            Customer("C1");
            Assert.True(EB.AddAddress(0, "C1", 0, "", "", "HOME", "1 Main St", "", "", "", "Springfield", "IL", "USA", "62701", false, false, true, "", false, "").Status);
            Assert.Single(EB.GetCustomerAddresses("C1", 0));   // the session's list is read again after each change
            Assert.True(EB.AddAddress(0, "C1", 0, "", "", "WORK", "2 Oak Ave", "", "", "", "Peoria", "IL", "USA", "61602", false, false, true, "Acme", false, "").Status);
            var home = EB.GetCustomerAddresses("C1", 0).Single(a => a.AddressTypeCodeString == "HOME");
            var work = EB.GetCustomerAddresses("C1", 0).Single(a => a.AddressTypeCodeString == "WORK");
            Assert.True(home.ShipToFlag && home.BillToFlag);   // the first address is both ship-to and bill-to
            Assert.False(work.ShipToFlag || work.BillToFlag);
            Assert.True(EB.ChangeDefaultAddress("C1", 0, work.CustomerAddressId.ToString(), true));
            Assert.Equal(new[] { "HOME:False", "WORK:True" }, EB.GetCustomerAddresses("C1", 0).Select(a => a.AddressTypeCodeString + ":" + a.ShipToFlag));   // the ship-to flag moved
            // Removing HOME leaves WORK as the only address.
            Assert.True(EB.RemoveAddress("C1", 0, home.CustomerAddressId).Status);
            Assert.Equal("WORK", EB.GetCustomerAddresses("C1", 0).Single().AddressTypeCodeString);
            // SaveAddress reports problems through the ref error string and returns the user
            // record, whose billing fields follow the edited address.
            string error = null;
            var user = EB.SaveAddress("C1", 0, work.CustomerAddressId, "USA", "3 Elm St", "", "", "", "Chicago", "IL", "60601", ref error);
            Assert.Equal("3 Elm St|Chicago", user.BillingAddress1 + "|" + user.BillingCity);   // the one address left
            Assert.Equal("3 Elm St", EB.GetCustomerAddresses("C1", 0).Single().Address1);
        }

        [Fact]
        public void ContactsKeepOnePrimaryAndPreferencesAndConsentAreRead()
        {
            Customer("C1");
            // Builds a phone contact whose primary flag defaults to true, so only the first save
            // below asks for a non-primary phone.
            ContactInfo Phone(string location, bool primary = true) => new ContactInfo { Type = "PHONE", Location = location, CountryCode = "USA", PhoneAreaCode = "555", PhoneNumber = "1234567", IsPrimary = primary };
            Assert.True(AppProvider.SaveContact("C1", 0, Phone("WORK", false)).Status);
            Assert.True(AppProvider.GetContacts("C1", 0).Single().IsPrimary);   // a first phone or e-mail is primary
            Assert.True(AppProvider.SaveContact("C1", 0, Phone("HOME")).Status);
            Assert.True(AppProvider.SaveContact("C1", 0, new ContactInfo { Type = "EMAIL", Location = "HOME", Contact = "pat@example.org" }).Status);
            var contacts = AppProvider.GetContacts("C1", 0);
            Assert.Equal("HOME", contacts.Single(c => c.Type == "PHONE" && c.IsPrimary).Location);   // the new primary phone demoted the old one
            // A phone is read back as the area code and number joined together, while the user
            // info separates them with a space.
            Assert.Equal("5551234567", contacts.Single(c => c.Location == "WORK").Contact);
            Assert.Equal("pat@example.org", contacts.Single(c => c.Type == "EMAIL" && c.IsPrimary).Contact);
            Assert.Equal("555 1234567", EB.APIGetUserInfoById("C1", 0).PrimaryPhone);
            // A search by the phone number alone, with the other criteria null, finds the
            // customer.
            Assert.Equal("C1", AppProvider.APIGetUserInformation(null, null, null, "1234567").Single().MasterCustomerId);   // found by that phone
            // Removing the WORK phone leaves the HOME phone and the e-mail.
            Assert.True(AppProvider.RemoveContact("C1", 0, Phone("WORK")).Status);
            Assert.Equal(2, AppProvider.GetContacts("C1", 0).Count);

            // The BALLOT code with a PAPER subcode is seeded before the paper election preference
            // is saved.
            Demographic("BALLOT", "PAPER");
            Assert.True(AppProvider.SaveCommPreferences("C1", 0, new CommunicationPreferences { AllowEmailFlag = true, PreferredCommMethodCode = "EMAIL", PreferredElectionMethodPaper = true }));
            // Only the flags that were set read back as true; phone contact and electronic
            // election stay false.
            var prefs = AppProvider.GetCusCommunicationPreferences("C1", 0);
            Assert.True(prefs.AllowEmailFlag && prefs.PreferredElectionMethodPaper);
            Assert.False(prefs.AllowPhoneFlag || prefs.PreferredElectionMethodElectronics);
            Assert.Equal("EMAIL", prefs.PreferredCommMethodCode);

        }

        [Fact]
        public void GdprConsentIsSavedThroughItsProcedure()
        {
            Customer("C1");
            Assert.False(EB.GetGDPR("C1", 0));
            Assert.True(EB.SaveGDPR("C1", 0));
            Assert.True(EB.GetGDPR("C1", 0));
            var optIns = Data.Collection<ICustomerOptIns>("CustomerOptIns");
            optIns.Fill();
            Assert.Single(optIns);   // the procedure's row, written once
        }

        [Fact]
        public void EmergencyContactsAreAddedReorderedAndRemoved()
        {
            Customer("C1");
            // The first contact gets priority 1 and the second priority 2; moving the second Up
            // swaps them.
            Assert.True(EB.AddEmergingContacts(0, "C1", 0, "Ann", "Sister", "MOBILE", "555-0101", 1, ""));
            Assert.True(EB.AddEmergingContacts(0, "C1", 0, "Bob", "Friend", "HOME", "555-0102", 2, ""));
            long bob = AppProvider.GetEmergingContacts("C1", 0).Single(c => c.ContactName == "Bob").EmergencyContactId;
            Assert.True(AppProvider.ChangePriorityEmergencyContacts("C1", 0, bob, "Up"));
            var contacts = AppProvider.GetEmergingContacts("C1", 0);
            Assert.Equal(new[] { "Bob:1", "Ann:2" }, contacts.Select(c => c.ContactName + ":" + c.Priority));
            // contacts[1] is now at priority 2, which is the contact added first.
            Assert.True(AppProvider.RemoveEmergingContact(contacts[1].EmergencyContactId, "C1", 0));
            Assert.Equal("Bob", AppProvider.GetEmergingContacts("C1", 0).Single().ContactName);

            // The MTG_EC demographic holds one free-text value, and a second save replaces the
            // first.
            Demographic("MTG_EC", "NAME");
            Assert.True(AppProvider.SaveDemographicEC("C1", 0, DemographicText: "Ann 555-0101").Success);
            Assert.True(AppProvider.SaveDemographicEC("C1", 0, DemographicText: "Bob 555-0102").Success);
            Assert.Equal("Bob 555-0102", AppProvider.GetDemographicEC("C1", 0));
        }

        [Fact]
        public void PersonalProfileIsSavedWithOneBirthYear()
        {
            Customer("C1");
            Data.AppCode("CUS", "GENDER", "F", "Female");
            // Two birth-year subcodes exist; saving the second over the first must leave exactly
            // one birth-year demographic.
            Demographic("BIRTHYEAR", "1979"); Demographic("BIRTHYEAR", "1980");
            var profile = new App.BO.Customer { MasterCustomerId = "C1", FirstName = "Patricia", LastName = "Lee", JobTitle = "Engineer", JobFunction = "ENG", Gender = "F", BirthYear = "1979" };
            Assert.True(EB.SaveCustomerDemographics(profile).Status);
            profile.BirthYear = "1980";
            Assert.True(EB.SaveCustomerDemographics(profile).Status);
            var user = EB.APIGetUserInfoById("C1", 0);
            // The user info maps the saved profile: the job title to Title, and the gender code F
            // to its description.
            Assert.Equal(new[] { "Patricia", "Engineer", "ENG", "Female", "1980" }, new[] { user.FirstName, user.Title, user.JobFunction, user.Gender, user.BirthYear });
            Assert.Single(AppProvider.GetDemographicsByDemographicCode("C1", 0, "BIRTHYEAR"));   // overwritten, not added
        }

        [Fact]
        public void SocietiesInterestsAndBallotAreCheckedAfterSaving()
        {
            Customer("C1");
            // Only AGU and GSA carry RECIPROCAL as their option, which is why the society list has
            // two entries and leaves out XYZ.
            Demographic("SOCIETYMBR", "AGU", "RECIPROCAL"); Demographic("SOCIETYMBR", "GSA", "RECIPROCAL"); Demographic("SOCIETYMBR", "XYZ");
            Demographic("SCC", "WEB"); Demographic("SCC", "MAIL");
            Demographic("BALLOT", "ELECTRONIC"); Demographic("BALLOT", "PAPER");
            // The pipe-separated list is saved, and the returned options show both entries
            // checked.
            Assert.Equal("AGU,GSA", Checked(EB.SaveSocieties("C1", 0, "AGU|GSA")));
            Assert.Equal(2, ((List<SELECTOPTION>)EB.GetSocieties("C1", 0).Data).Count);   // reciprocal societies only
            Assert.Equal("AGU", Checked(EB.DeleteDemographicSubcode("C1", 0, "SOCIETYMBR", "GSA")));
            Assert.Equal("WEB", Checked(EB.SaveInterests("C1", 0, "WEB")));
            // Adding one subcode keeps the saved WEB, so both are checked, listed as MAIL, WEB.
            Assert.Equal("MAIL,WEB", Checked(EB.AddDemographicSubcode("C1", 0, "SCC", "MAIL")));
            Assert.Equal("MAIL,WEB", Checked(EB.GetInterests("C1", 0)));
            Assert.Equal("ELECTRONIC", Checked(EB.GetBallot("C1", 0)));   // a first read saves the default
            // Saving PAPER replaces the default ELECTRONIC as the one checked ballot choice.
            Assert.Equal("PAPER", Checked(EB.SaveBallot("C1", 0, "PAPER")));
        }

        [Fact]
        public void EducationIsSavedListedAndDeleted()
        {
            Customer("C1");
            Data.AppCode("CUS", "PROG_DEGREE", "BS", "Bachelor of Science");
            Data.AppCode("CUS", "PROG_TYPE", "FT", "Full time");
            // The institution's name holds double quotes, and the assert below shows it read back
            // with single quotes.
            Stubs.SqlEngine.Execute("INSERT INTO USR_VELNEVEX_EDUCATION_MASTER_RECORDS_VW (MASTER_CUSTOMER_ID, SUB_CUSTOMER_ID, LABEL_NAME) VALUES ('U1', 0, 'State \"U\"')");
            // Saves a BS, full-time program at institution U1 with begin and end dates.
            var saved = EB.SaveCustomerEducations("C1", 0, 0, "BS", "FT", "U1", "State U", new DateTime(2000, 9, 1), new DateTime(2004, 6, 1));
            var row = ((List<object>)saved.Data).Single();
            // The degree code is turned into its description, and the end date is formatted as
            // month/day/year.
            Assert.Equal("Bachelor of Science|06/01/2004", Prop(row, "ProgDegreeDescription") + "|" + Prop(row, "EndDate"));
            Assert.Equal("State 'U'", Prop(((List<object>)Prop(saved.StaticData, "Institutions")).Single(), "LabelName"));
            var both = (List<object>)EB.SaveCustomerEducations("C1", 0, 0, "BS", "FT", "U1", "State U", new DateTime(2005, 9, 1), new DateTime(2007, 6, 1)).Data;
            Assert.Equal(new[] { "06/01/2004", "06/01/2007" }, both.Select(e => Prop(e, "EndDate")).OrderBy(d => d));   // a second education keeps the first
            // Deleting by the first row's id leaves only the second education.
            var left = (List<object>)EB.DeleteCustomerEducations("C1", 0, (long)Prop(row, "CustomerEducationId")).Data;
            Assert.Equal("06/01/2007", Prop(left.Single(), "EndDate"));
        }

        [Fact]
        public void StudentChapterIsSavedListedAndDeleted()
        {
            Customer("C1");
            // The chapter is a customer with class CHAPTER, record type T and ACTIVE status, and
            // with these fields GetChapters lists it below.
            Customer("CH1", "Metro Chapter", c => { c.CustomerClassCodeString = "CHAPTER"; c.RecordType = "T"; c.CustomerStatusCodeString = "ACTIVE"; c.LastFirstName = "Metro Chapter"; });
            // The membership runs from one year back to one year ahead, so it counts as current.
            var saved = EB.SaveStudentChapterMemberships("C1", 0, 0, "CH1", DateTime.Today.AddYears(-1), DateTime.Today.AddYears(1));
            var current = ((List<Chapter>)saved.Data).Single();
            Assert.Equal("CH1|Metro Chapter", current.RelatedMasterCustomerId + "|" + current.RelatedName);
            Assert.Equal("CH1", Prop(AppProvider.GetChapters().Single(), "value"));
            Assert.Equal("CH1", AppProvider.GetCustomerCurrentChapter("C1", 0)[0].RelatedMasterCustomerId);
            // DeleteRelationship takes the relationship id, which is held as a string and parsed
            // here, and returns the remaining chapters, now none.
            Assert.Empty((List<Chapter>)EB.DeleteRelationship("C1", 0, long.Parse(current.CustomerRelationshipId)).Data);
            // The employment types list holds one entry, Employer.
            Assert.Equal("Employer", Prop(AppProvider.GetEmploymentTypes().Single(), "Type"));
        }

        [Fact]
        public void EmployerIsSavedListedAndEnded()
        {
            Customer("C1");
            Demographic("INDUSTRYCL", "TECH");   // the form's industry list
            Demographic("DEPARTMENT", "SALES");
            // The employer is given by name only, with no related customer id and MinValue as the
            // end date; it is saved with department SALES, industry TECH and type of work ENG.
            var saved = EB.SaveEmployer("C1", 0, 0, "", "Acme", DateTime.Today.AddYears(-2), DateTime.MinValue, "", "SALES", "TECH", "ENG", true);
            var employer = ((List<object>)saved.Data).Single();
            Assert.Equal("Acme", Prop(employer, "RelatedName"));
            Assert.Equal("Acme|ENG", EB.APIGetUserInfoById("C1", 0).Company + "|" + EB.APIGetUserInfoById("C1", 0).JobFunction);   // the current primary employer, the type of work
            Assert.Equal("SALES|TECH", AppProvider.GetDemographicsByDemographicCode("C1", 0, "DEPARTMENT").Single().DemographicSubcodeString + "|" + AppProvider.GetDemographicsByDemographicCode("C1", 0, "INDUSTRYCL").Single().DemographicSubcodeString);
            // Ending the employer returns an empty list.
            Assert.Empty((List<object>)EB.DeleteEmployer("C1", 0, (long)Prop(employer, "CustomerRelationshipId")).Data);
            Customer("CO1", "Beta Corp");
            // This time the employer is an existing customer's id with no name, and that
            // customer's label name is what the form's employer list shows.
            EB.SaveEmployer("C1", 0, 0, "CO1", "", DateTime.Today.AddYears(-1), DateTime.MinValue, "", "", "", "", true);
            Assert.Equal("Beta Corp", Prop(((List<object>)Prop(EB.GetEmployer("C1", 0).StaticData, "Employers")).Single(), "LabelName"));   // the employers' list of the form
        }

        [Fact]
        public void CommitteePositionsAreSplitIntoCurrentPastAndFuture()
        {
            void Position(ICustomer member, string code, DateTime begin, DateTime end)
            {
                // Adds a position on committee COM1 to the member before the member is saved.
                var p = (ICommitteeMember)member.CommitteeMemberships.AddNew();
                p.CommitteeMasterCustomer = "COM1"; p.PositionCode = code; p.BeginDate = begin; p.EndDate = end;
            }
            Customer("C1", set: c =>
            {
                Position(c, "CHAIR", DateTime.Today.AddYears(-1), DateTime.MinValue);   // no end date: current
                Position(c, "MEMBER", DateTime.Today.AddYears(-3), DateTime.Today.AddYears(-2));
                Position(c, "SECRETARY", DateTime.Today.AddMonths(1), DateTime.Today.AddYears(1));
            });
            Customer("COM1", "Budget Committee");
            // Positions are split around today: the open-ended one that began a year ago is
            // current, the one that ended two years ago is past, and the one starting next month
            // is future; the committee name comes from COM1's label name.
            var info = AppProvider.GetCusCommitteesInfo("C1", 0);
            Assert.Equal("Budget Committee:CHAIR", info.CurrentPositions.Select(p => p.CommitteeName + ":" + p.Position).Single());
            Assert.Equal("MEMBER", info.PastPositions.Single().Position);
            Assert.Equal("SECRETARY", info.FuturePositions.Single().Position);
            var stored = Data.Collection<ICustomers>("Customers");
            stored.Fill("C1", 0);
            Assert.Equal(DateTime.MinValue, stored[0].CommitteeMemberships[0].EndDate);   // the open end set in memory only, never saved
            // Saving C1 again with sub id 1 makes a separate member, whose position is found with
            // that sub id.
            Customer("C1", set: c => { c.SubCustomerId = 1; Position(c, "MEMBER", DateTime.Today.AddYears(-1), DateTime.Today.AddYears(1)); });
            Assert.Equal("Budget Committee:MEMBER", AppProvider.GetCusCommitteesInfo("C1", 1).CurrentPositions.Select(p => p.CommitteeName + ":" + p.Position).Single());   // a member with a sub id
        }

        [Fact]
        public void ReferralIsCreatedAndReplaced()
        {
            Customer("C1");
            // Null until a referral is created.
            Assert.Null(EB.GetReferral("C1", 0));
            Assert.True(EB.CreateReferral("C1", 0, "Ann Bell", "ann@example.org").Success);
            // A second referral with an e-mail replaces the first, so the newer name and e-mail
            // are read back.
            Assert.True(EB.CreateReferral("C1", 0, "Bo Chan", "bo@example.org").Success);
            var referral = EB.GetReferral("C1", 0);
            Assert.Equal("Bo Chan|bo@example.org", referral.name + "|" + referral.email);
            EB.CreateReferral("C1", 0, "Cy Dunn", "");   // no email: no replacement, the stored referral stays
            Assert.Equal("Bo Chan", EB.GetReferral("C1", 0).name);
        }
    }
}
