// Stand-in for the engine's physics (UnityEngine), plain: every collider is a box aligned to the world
// axes; rigidbodies move by their velocity, are pushed out of solid colliders, and raise
// OnCollisionEnter and OnTriggerEnter at first contact.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal bool Live => enabled && this && gameObject.activeInHierarchy;

        internal void GetBox(out Vector3 pMin, out Vector3 pMax, float pGrow = 0)
        {
            // A collider that is not a BoxCollider fails this cast with InvalidCastException,
            // while Unity also has sphere, capsule and mesh colliders.
            BoxCollider vBox = (BoxCollider)this;
            Vector3 vScale = transform.lossyScale;
            Vector3 vCenter = transform.position + Vector3.Scale(vScale, vBox.center);
            Vector3 vHalf = Vector3.Scale(vScale, vBox.size) / 2;
            vHalf = new Vector3(System.Math.Abs(vHalf.x) + pGrow, System.Math.Abs(vHalf.y) + pGrow, System.Math.Abs(vHalf.z) + pGrow);
            pMin = vCenter - vHalf;
            pMax = vCenter + vHalf;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public float mass = 1;
        internal HashSet<Collider> _contacts = new HashSet<Collider>();

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void MoveRotation(Quaternion pRotation)
        {
            rotation = pRotation;
        }

        public void AddForce(Vector3 pForce)
        {
            velocity += pForce * Time.fixedDeltaTime / mass;
        }
    }

    public struct ContactPoint
    {
        public Vector3 normal;
    }

    public class Collision
    {
        public GameObject gameObject;
        public ContactPoint[] contacts;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Vector3 pOrigin, Vector3 pDirection, out RaycastHit pHit, float pMaxDistance, int pLayerMask)
        {
            return Cast(pOrigin, 0, pDirection, out pHit, pMaxDistance, pLayerMask);
        }

        public static bool SphereCast(Vector3 pOrigin, float pRadius, Vector3 pDirection, out RaycastHit pHit, float pMaxDistance)
        {
            // The sphere is treated as the box grown by the radius on every axis, so corners are
            // hit sooner than in Unity, and the mask -1 also takes layer 2, which Unity's default
            // mask leaves out.
            return Cast(pOrigin, pRadius, pDirection, out pHit, pMaxDistance, -1);
        }

        // The nearest enabled box hit; a ray that starts inside a box does not hit that box
        static bool Cast(Vector3 pOrigin, float pRadius, Vector3 pDirection, out RaycastHit pHit, float pMaxDistance, int pLayerMask)
        {
            pHit = default;
            Vector3 vDirection = pDirection.normalized;
            float vBest = pMaxDistance;
            bool vFound = false;
            foreach (Collider vCollider in Engine.Find<Collider>(false))
            {
                if (!vCollider.enabled || (pLayerMask & (1 << vCollider.gameObject.layer)) == 0)
                    continue;
                vCollider.GetBox(out Vector3 vMin, out Vector3 vMax, pRadius);
                float[] vO = { pOrigin.x, pOrigin.y, pOrigin.z }, vD = { vDirection.x, vDirection.y, vDirection.z };
                float[] vLo = { vMin.x, vMin.y, vMin.z }, vHi = { vMax.x, vMax.y, vMax.z };
                if (Enumerable.Range(0, 3).All(a => vO[a] >= vLo[a] && vO[a] <= vHi[a]))
                    continue;
                float vNear = 0, vFar = float.MaxValue;
                int vAxis = -1;
                bool vMiss = false;
                for (int a = 0; a < 3 && !vMiss; a++)
                {
                    if (System.Math.Abs(vD[a]) < 1e-8f)
                    {
                        vMiss = vO[a] < vLo[a] || vO[a] > vHi[a];
                        continue;
                    }
                    float vT1 = (vLo[a] - vO[a]) / vD[a], vT2 = (vHi[a] - vO[a]) / vD[a];
                    if (System.Math.Min(vT1, vT2) > vNear)
                    {
                        vNear = System.Math.Min(vT1, vT2);
                        vAxis = a;
                    }
                    vFar = System.Math.Min(vFar, System.Math.Max(vT1, vT2));
                    vMiss = vNear > vFar;
                }
                if (vMiss || vAxis < 0 || vNear > vBest)
                    continue;
                float[] vNormal = new float[3];
                vNormal[vAxis] = -System.Math.Sign(vD[vAxis]);
                vBest = vNear;
                vFound = true;
                pHit = new RaycastHit { point = pOrigin + vDirection * vNear, normal = new Vector3(vNormal[0], vNormal[1], vNormal[2]), distance = vNear, collider = vCollider };
            }
            return vFound;
        }

        static bool Overlap(Collider pA, Collider pB, out Vector3 pPush)
        {
            pA.GetBox(out Vector3 vMinA, out Vector3 vMaxA);
            pB.GetBox(out Vector3 vMinB, out Vector3 vMaxB);
            float vX = System.Math.Min(vMaxA.x, vMaxB.x) - System.Math.Max(vMinA.x, vMinB.x);
            float vY = System.Math.Min(vMaxA.y, vMaxB.y) - System.Math.Max(vMinA.y, vMinB.y);
            float vZ = System.Math.Min(vMaxA.z, vMaxB.z) - System.Math.Max(vMinA.z, vMinB.z);
            // The push out of B, along the axis of least overlap
            Vector3 vDelta = (vMinA + vMaxA - vMinB - vMaxB) / 2;
            if (vX <= vY && vX <= vZ)
                pPush = new Vector3(Mathf.Sign(vDelta.x) * vX, 0, 0);
            else if (vY <= vZ)
                pPush = new Vector3(0, Mathf.Sign(vDelta.y) * vY, 0);
            else
                pPush = new Vector3(0, 0, Mathf.Sign(vDelta.z) * vZ);
            return vX > 0 && vY > 0 && vZ > 0;
        }

        internal static void Step()
        {
            List<Collider> vColliders = Engine.Find<Collider>(false).Where(c => c.enabled).ToList();
            // Only colliders with no Rigidbody on their own object are solid, so two rigidbodies
            // never collide with each other, unlike Unity.
            List<Collider> vSolids = vColliders.Where(c => !c.isTrigger && c.GetComponent<Rigidbody>() == null).ToList();
            HashSet<(Collider, Collider)> vTouching = new HashSet<(Collider, Collider)>();

            foreach (Rigidbody vBody in Engine.Find<Rigidbody>(false))
            {
                if (vBody.useGravity)
                    vBody.velocity += gravity * Time.fixedDeltaTime;
                vBody.position += vBody.velocity * Time.fixedDeltaTime;

                HashSet<Collider> vContacts = new HashSet<Collider>();
                foreach (Collider vOwn in vBody.gameObject._components.OfType<Collider>().Where(c => c.enabled && !c.isTrigger))
                {
                    foreach (Collider vSolid in vSolids)
                    {
                        if (!Overlap(vOwn, vSolid, out Vector3 vPush))
                            continue;
                        vBody.position += vPush;
                        Vector3 vNormal = vPush.normalized;
                        float vInto = Vector3.Dot(vBody.velocity, vNormal);
                        if (vInto < 0)
                            vBody.velocity -= vNormal * vInto;
                        vContacts.Add(vSolid);
                        if (!vBody._contacts.Contains(vSolid))
                            Engine.SendToObject(vBody.gameObject, "OnCollisionEnter", new Collision { gameObject = vSolid.gameObject, contacts = new[] { new ContactPoint { normal = vNormal } } });
                    }
                }
                vBody._contacts = vContacts;
            }

            // Triggers: once when a rigidbody's collider starts to overlap one
            foreach (Rigidbody vBody in Engine.Find<Rigidbody>(false))
            {
                foreach (Collider vOwn in vBody.gameObject._components.OfType<Collider>().ToArray())
                {
                    foreach (Collider vTrigger in vColliders.Where(c => c.isTrigger && c.gameObject != vBody.gameObject))
                    {
                        if (!vOwn.Live || !vTrigger.Live || !Overlap(vOwn, vTrigger, out _))
                            continue;
                        vTouching.Add((vOwn, vTrigger));
                        if (_touching.Contains((vOwn, vTrigger)))
                            continue;
                        // No OnTriggerStay or OnTriggerExit is ever sent, unlike Unity.
                        Engine.SendToObject(vOwn.gameObject, "OnTriggerEnter", vTrigger);
                        Engine.SendToObject(vTrigger.gameObject, "OnTriggerEnter", vOwn);
                    }
                }
            }
            _touching = vTouching;
        }
    }
}
