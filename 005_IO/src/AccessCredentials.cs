/*
 * Holds two fixed credential pairs as static read-only properties; the Credentials setters are
 * internal, so only this assembly can assign a user name or password.
 */
namespace IO
{
    public static class AccessCredentials
    {
        public static Credentials RabbitMQ { get; } = new Credentials
        {
            UserName = "nemo",
            Password = "<rabbitmq-password>",
        };
        
        public static Credentials Moxa { get; } = new Credentials
        {
            UserName = "admin",
            Password = "<moxa-password>",
        };
    }

    public struct Credentials
    {
        public string UserName { get; internal set; }

        public string Password { get; internal set; }
    }
}
