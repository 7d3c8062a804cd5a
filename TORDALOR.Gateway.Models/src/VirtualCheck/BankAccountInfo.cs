/*
 * Bank account details for a check payment. It has routing and account numbers with their module
 * keys, a type that is mapped by hand, and an ignored prior reference. It can be rebuilt from a
 * pipe-separated vault string, and through ICustomMapper it writes the account type code.
 */
using TORDALOR.Gateway.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;
using TORDALOR.Gateway.Models.Attributes;

namespace TORDALOR.Gateway.Models.VirtualCheck
{
    public class BankAccountInfo : ICustomMapper
    {
        [Required]
        [ModuleIgnore]
        public AccountType? Type { get; set; }

        [Required]
        [ModuleKey("C_RTE")]
        [SimpleText]
        public string RoutingNumber { get; set; }

        [Required]
        [ModuleKey("C_ACCT")]
        [RegularExpression(@"^[\w\-\s\/\+\=]{1,}$")]
        public string AccountNumber { get; set; }

        [ModuleIgnore]
        public string PriorReference { get; set; }

        public static BankAccountInfo FromVaultString(string s)
        {
            // Expects at least three pipe-separated parts: routing, account and type code. Fewer
            // parts cause an IndexOutOfRangeException on the indexing below.
            var vi = s.Split('|');
            var bank = new BankAccountInfo
            {
                RoutingNumber = vi[0],
                AccountNumber = vi[1]
            };
            // For example, "111|222|SAV" gives Savings. A code other than DDA or SAV leaves Type
            // null.
            if (vi[2] == "DDA")
            {
                bank.Type = AccountType.Checking;
            }
            else if (vi[2] == "SAV")
            {
                bank.Type = AccountType.Savings;
            }
            return bank;
        }

        void ICustomMapper.Map(StringBuilder stringBuilder)
        {
            // Only an explicit Savings writes SAV. Checking and a null Type both write DDA.
            var type = Type == AccountType.Savings && Type.HasValue ? "SAV" : "DDA";
            stringBuilder.Append("&C_ACCT_TYPE=");
            stringBuilder.Append(type);
        }
    }
}
