namespace Models
{
    /// <summary>
    /// Wrapper type that only holds the nested authcode structure.
    /// </summary>
    public class AuthCode
    {
        /// Authcode structure
        public struct AuthCodeStruct
        {
            /// Authcode string
            public string AuthCode { get; set; }
            /// Authcode type
            public CardType CardType { get; set; }
        }
    }
}
