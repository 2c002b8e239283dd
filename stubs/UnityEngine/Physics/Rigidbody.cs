// Stand-in for Unity's Rigidbody (UnityEngine physics module): integrates forces, gravity and velocity each fixed step; Physics pushes it out of static colliders.
namespace UnityEngine
{
    /// <summary>
    /// A body moved by the physics step: forces added between steps are applied at the next one,
    /// then gravity, damping and the velocities move the transform. Torque turns it as a body whose
    /// inertia equals its mass.
    /// </summary>
    public class Rigidbody : Component
    {
        const float MaxAngularSpeed = 7f;

        Vector3 pendingAcceleration;
        Vector3 pendingVelocityChange;
        Vector3 pendingAngularAcceleration;
        Vector3 pendingAngularVelocityChange;
        Vector3 localCenterOfMass;
        public Vector3 linearVelocity;
        /// <summary>The velocity the last step moved with, before any wall took part of it: what a collision reports.</summary>
        internal Vector3 impactVelocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float linearDamping;
        public float angularDamping = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public bool automaticCenterOfMass = true;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }

        public Vector3 centerOfMass
        {
            get => localCenterOfMass;
            set { localCenterOfMass = value; automaticCenterOfMass = false; }
        }

        internal Vector3 worldCenterOfMass => transform.TransformPoint(localCenterOfMass);

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: pendingAcceleration += force / mass; break;
                case ForceMode.Acceleration: pendingAcceleration += force; break;
                case ForceMode.Impulse: pendingVelocityChange += force / mass; break;
                case ForceMode.VelocityChange: pendingVelocityChange += force; break;
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: pendingAngularAcceleration += torque / mass; break;
                case ForceMode.Acceleration: pendingAngularAcceleration += torque; break;
                case ForceMode.Impulse: pendingAngularVelocityChange += torque / mass; break;
                case ForceMode.VelocityChange: pendingAngularVelocityChange += torque; break;
            }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) =>
            linearVelocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);

        /// <summary>One fixed step: applies what was added since the last one and moves the transform.</summary>
        internal void Integrate(float dt)
        {
            if (!isKinematic)
            {
                linearVelocity += pendingAcceleration * dt + pendingVelocityChange;
                angularVelocity += pendingAngularAcceleration * dt + pendingAngularVelocityChange;
                if (useGravity) linearVelocity += Physics.gravity * dt;
                linearVelocity *= 1f / (1f + dt * linearDamping);
                angularVelocity *= 1f / (1f + dt * angularDamping);
                if (angularVelocity.magnitude > MaxAngularSpeed) angularVelocity = angularVelocity.normalized * MaxAngularSpeed;
                if ((constraints & RigidbodyConstraints.FreezePosition) != 0) linearVelocity = Vector3.zero;
                if ((constraints & RigidbodyConstraints.FreezeRotation) != 0) angularVelocity = Vector3.zero;

                transform.position += linearVelocity * dt;
                float speed = angularVelocity.magnitude;
                if (speed > 0f)
                    transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity / speed) * transform.rotation;
            }
            impactVelocity = linearVelocity;
            pendingAcceleration = pendingVelocityChange = Vector3.zero;
            pendingAngularAcceleration = pendingAngularVelocityChange = Vector3.zero;
        }
    }
}
