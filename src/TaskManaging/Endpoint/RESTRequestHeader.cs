/*
 * One HTTP header name and value pair, plus the request timeout RESTTask applies, in seconds.
 */
namespace Quavinix
{
    public class RESTRequestHeader
    {
        public const int HTTP_TIMEOUT_SECONDS = 10;

        public string Name;
        public string Value;

        public RESTRequestHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
