/*
 * Extension helpers for validation and for picking card data out of a bankcard request. The
 * ValidateRequired overloads are lazy iterators, so nothing is checked until the caller enumerates
 * the results. Data and CardInfo both look at the Retail, ECommerce and HealthCare slots of a
 * BankcardProcessingRequest.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using TORDALOR.Gateway.DataAnnotations;
using TORDALOR.Gateway.Models.Bankcard;

namespace TORDALOR.Gateway.Models
{
    public static class Extensions
    {
        private static string REQUIRED_FORMAT = "{0} is required";

        public static IEnumerable<ValidationResult> ValidateRequired(this object value, string propertyName)
        {
            if (value == null)
            {
                // Yields one "{name} is required" result for a null value, for example "Total is
                // required", and yields nothing otherwise.
                yield return new ValidationResult(string.Format(REQUIRED_FORMAT, propertyName), new []{propertyName});
            }
        }

        public static IEnumerable<ValidationResult> ValidateRequired(this object item, IEnumerable<string> propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                var flags = BindingFlags.Public | BindingFlags.Instance;
                // Each name must be a public instance property of item. A name that is not one
                // leaves property null before GetValue runs.
                var property = item.GetType().GetProperty(propertyName, flags);
                if (property.GetValue(item) == null)
                {
                    yield return new ValidationResult(string.Format(REQUIRED_FORMAT, property.Name), new[] {property.Name});
                }
            }
        }

        public static BankcardProcessingData Data(this BankcardProcessingRequest request)
        {
            // Checks the slots in a fixed priority, so Retail wins even when ECommerce is also
            // set.
            if (request.Retail != null) return request.Retail;
            if (request.ECommerce != null) return request.ECommerce;
            if (request.HealthCare != null) return request.HealthCare;
            return null;
        }

        public static ICardInfo CardInfo(this BankcardProcessingRequest request)
        {
            var cardInfos = new List<ICardInfo>
            {
                request.Retail,
                request.ECommerce,
                request.HealthCare
            };
            // The count check runs first because SingleOrDefault throws when more than one element
            // matches. Two filled slots give null here, and no filled slots also end in null.
            if (cardInfos.Where(i => i != null).Count() > 1) return null;
            return cardInfos.SingleOrDefault(i => i != null);
        }
    }
}
