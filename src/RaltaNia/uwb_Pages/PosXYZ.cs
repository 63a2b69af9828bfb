namespace RaltaNia.uwb_Pages
{
    public class PosXYZ
    {
        public short id;
        public short x;

        public short y;

        public short z;

        public short yaw;

        public PosXYZ(short _id, short _x, short _y, short _yaw, short _z = 0)
        {
            this.x = _x;
            this.y = _y;
            this.yaw = _yaw;
            this.z = _z;
            this.id = _id;
        }
    }
}
