/*
 * Immutable pair of a success flag and response text, both fixed at construction.
 */
namespace IO
{
    public struct ManagerCommandResponse
    {
        public readonly bool success;
        public readonly string response;

        public ManagerCommandResponse(bool success, string response)
        {
            this.success = success;
            this.response = response;
        }
    }
}
