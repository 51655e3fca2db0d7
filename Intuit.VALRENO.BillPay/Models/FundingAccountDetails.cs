/*
 * Holds one funding account, bank or card, along with the contact and card fields used for credit
 * card payment. The copy constructor assigns every settable property from another instance.
 * Because each property is a value type or an immutable string, a copy can change without
 * affecting its source. Only the derived FormattedAccountBalance is excluded from JSON.
 */
using Intuit.VALRENO.BillPay.Helper;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Intuit.VALRENO.BillPay.Models
{
    [ExcludeFromCodeCoverage]
    public class FundingAccountDetails
    {
        public FundingAccountDetails()
        { 

        }
        /// <summary>
        /// The source must not be null, since its members are read directly; a property added to
        /// this class must also be copied here, or copies will leave it at its default.
        /// </summary>
        public FundingAccountDetails(FundingAccountDetails fundingAccountDetails)
        {
            Qid = fundingAccountDetails.Qid;
            BankName = fundingAccountDetails.BankName;
            AccountName = fundingAccountDetails.AccountName;
            AccountNumber = fundingAccountDetails.AccountNumber;
            AccountBalance = fundingAccountDetails.AccountBalance;
            RoutingNumber = fundingAccountDetails.RoutingNumber;
            FirstName = fundingAccountDetails.FirstName;
            LastName = fundingAccountDetails.LastName;
            CardNumber = fundingAccountDetails.CardNumber;
            StaticPaymentId = fundingAccountDetails.StaticPaymentId;
            ContactRef = fundingAccountDetails.ContactRef;
            PhoneRef = fundingAccountDetails.PhoneRef;
            AccountType = fundingAccountDetails.AccountType;
            IsBillPayEnabled = fundingAccountDetails.IsBillPayEnabled;
            CardCvv = fundingAccountDetails.CardCvv;
            ExpiryMonth = fundingAccountDetails.ExpiryMonth;
            ExpiryYear = fundingAccountDetails.ExpiryYear;
            Address = fundingAccountDetails.Address;
            City = fundingAccountDetails.City;
            State = fundingAccountDetails.State;
            Phone = fundingAccountDetails.Phone;
            Zip = fundingAccountDetails.Zip;
            EMail = fundingAccountDetails.EMail;
            MiddleInitial = fundingAccountDetails.MiddleInitial;
            PaymentMethodId = fundingAccountDetails.PaymentMethodId;
        }

        /// <summary>
        /// Used as the key by FundingAccountCollection, so it must be unique within one collection.
        /// </summary>
        public uint Qid { get; set; }
        public string BankName { get; set; }
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }
        public double AccountBalance { get; set; }
        public string RoutingNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CardNumber { get; set; }
        public string StaticPaymentId { get; set; }
        public string ContactRef { get; set; }
        public string PhoneRef { get; set; }
        public string AccountType { get; set; }
        public bool IsBillPayEnabled { get; set; }

       
        //Fields Required for Credit Card Payment
        public string CardCvv { get; set; }
        /// <summary>
        /// Numeric, unlike ExpiryYear, which is kept as text.
        /// </summary>
        public int ExpiryMonth { get; set; }
        public string ExpiryYear { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Phone { get; set; }
        public string Zip { get; set; }
        public string EMail { get; set; }
        public string MiddleInitial { get; set; }
        public string PaymentMethodId { get; set; }

        /// <summary>
        /// Current-culture currency with two decimals, e.g. 1234.5 gives "$1,234.50" under en-US.
        /// </summary>
        [JsonIgnore]
        public string FormattedAccountBalance
        {
            get { return string.Format("{0:C2}", AccountBalance); }
        }
    }
}
