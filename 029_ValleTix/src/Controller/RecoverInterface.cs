/*
 * Exposes three settable integers named for a user type, minutes and days.
 */
namespace ValleTix.Controller
{
    public interface RecoverInterface
    {
        int m_user_type { get; set; }
        int m_user_mins { get; set; }
        int m_user_days { get; set; }
    }
}
