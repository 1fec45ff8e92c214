/*
 * Declares the two kinds of group: system-made and user-created.
 */
namespace MeldeVel
{
    public class GroupModel
    {
        public enum enmGroupType
        {
            SYSTEM_GROUP,
            USER_CREATE_GROUP
        }
    }
}
