/*
 * Exposes the replicator's normal return code under the RepAnswerCodes name.
 */
namespace RepClient
{
    public static partial class RepAnswerCodes
    {
        public const int NORMAL_RETURN = RepMessage.NORMAL_RETURN;
    }
}
