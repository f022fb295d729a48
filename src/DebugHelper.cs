/*
 * Logging helpers that write a GameObject's transform hierarchy, components or colliders to
 * Mod.Log.
 */
using UnityEngine;

namespace Galmenix.AppearanceOffsets
{
    public static class DebugHelper
    {
        public static float debugFloat { get; set; }
        public static Vector3 debugVector { get; set; }
        /// <summary>
        /// Depth-first walk in which each level adds three spaces of indent, so with indentAmount 1
        /// a grandchild is logged after six spaces. The childCount check only skips the recursive
        /// call for leaves.
        /// </summary>
        public static void ListAllChildTransforms(Transform transform, int indentAmount)
        {
            var indent = "   ";
            var inset = "";
            for(int i = 0;i < indentAmount;i++)
            {
                inset += indent;
            }
            for(int i = 0; i < transform.childCount; i++)
            {
                Mod.Log.LogInfo(inset + "Transform: " + transform.GetChild(i).name);
                if(transform.GetChild(i).childCount > 0)
                    ListAllChildTransforms(transform.GetChild(i), indentAmount+1);
            }
        }
        
        public static void ListAllComponents(GameObject gameObject)
        {
            // includeInactive is false, and the object's own components are listed along with
            // those of its children.
            Component[] comps = gameObject.GetComponentsInChildren(typeof(Component), false);
            foreach(var comp in comps)
            {
                Mod.Log.LogInfo("Component: " + comp.ToString());
            }
        }
        public static void ListAllColliders(GameObject gameObject)
        {
            Component[] comps = gameObject.GetComponentsInChildren(typeof(Collider), false);
            foreach(var comp in comps)
            {
                Mod.Log.LogInfo("Collider: " + comp.ToString());
            }
        }
    }
}
