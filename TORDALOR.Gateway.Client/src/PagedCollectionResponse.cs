/*
 * Holds one page of a gateway collection: the item list, the paging counts, and the links to this,
 * the next and the previous page, mapped from lower-case JSON names by the DataMember attributes.
 * The 'prev' field maps to Previous.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TORDALOR.Gateway.Client
{
    [DataContract]
    public class PagedCollectionResponse<T>
    {
        [DataMember(Name = "totalItemCount")]
        public int TotalItemCount { get; set; }

        [DataMember(Name = "pageSize")]
        public int PageSize { get; set; }

        [DataMember(Name = "pageNumber")]
        public int PageNumber { get; set; }

        [DataMember(Name = "href")]
        public string Href { get; set; }

        [DataMember(Name = "next")]
        public string Next { get; set; }

        [DataMember(Name = "prev")]
        public string Previous { get; set; }

        [DataMember(Name = "items")]
        public List<T> Items { get; set; }
    }
}
