// Stand-in for Unity's joints (UnityEngine physics module): keep their values; joints are not solved.
namespace UnityEngine
{
    /// <summary>Angle limits of a hinge, in degrees.</summary>
    public struct JointLimits
    {
        public float min;
        public float max;
    }

    /// <summary>Base of the joints: what body it ties to, where, and about which axis.</summary>
    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public Vector3 axis = Vector3.right;
    }

    /// <summary>A spring joint: keeps its connection only.</summary>
    public class SpringJoint : Joint
    {
    }

    /// <summary>A hinge joint: keeps limits and the motor switch; with no solving it stays at angle 0.</summary>
    public class HingeJoint : Joint
    {
        public JointLimits limits;
        public bool useMotor;

        public float angle => 0f;
    }
}
