/*
 * Plain holder of a name, room relation and property attribute; GroupTree.DestroyShallow disposes
 * the attribute.
 */
namespace ZalneRex
{
    internal class TypeRoomAttribute
    {
        public string name;
        public RoomRelation type;
        public PropertyAttribute attribute;

        public TypeRoomAttribute()
        {
        }
    }
}
