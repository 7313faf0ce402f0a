/*
 * Declares the request and response shapes used to authenticate against the e-mail service and to
 * read back access-token details. They are nested inside DataContract next to two empty local
 * attribute classes that the tags on every shape use. Those attributes hold no members, so in the
 * shown code they only mark types and properties.
 */
namespace Zaldatec
{
    using System;

    /// <summary>
    /// Acts as a container only; every shape is a nested class.
    /// </summary>
    internal class DataContract
    {
        //Wrapper Contract classes
        internal class DataContractAttribute : Attribute
        {
        }

        internal class DataMemberAttribute : Attribute
        {
        }

        [DataContract]
        internal class ResponseData
        {
            [DataMember]
            public int Code { get; set; }

            [DataMember]
            public string Message { get; set; }
        }

        [DataContract]
        internal class ResponseData<T> : ResponseData
        {
            [DataMember]
            public T Result { get; set; }
        }

        [DataContract]
        internal class AuthRequestData
        {
            /// <summary>
            /// Customer key
            /// </summary>
            [DataMember]
            public string UserName { get; set; }

            /// <summary>
            /// Service specific password
            /// </summary>
            [DataMember]
            public string Password { get; set; }
        }

        /// <summary>
        /// Token details returned after authentication, including when the token expires.
        /// </summary>
        [DataContract]
        internal class AccessTokenInformationResponseData
        {
            [DataMember]
            public int CustomerId { get; set; }

            [DataMember]
            public int UserGroupId { get; set; }

            [DataMember]
            public int UserId { get; set; }

            [DataMember]
            public int LanguageId { get; set; }

            [DataMember]
            public string LanguageCode { get; set; }

            [DataMember]
            public System.DateTime AccessTokenExpiry { get; set; }
        }
    }
}
