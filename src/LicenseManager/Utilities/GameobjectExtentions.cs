/*
 * Extension methods that recolour UI graphics on a GameObject. Color and ColorFilteredBy both
 * collect MaskableGraphic components from the object itself and from its immediate children.
 * ColorFilteredBy then keeps only those whose exact runtime type is listed. Each method assigns
 * the same colour to every graphic it keeps.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;

namespace LicenseManager.Utilities
{
    public static class GameobjectExtentions
    {
        private static List<MaskableGraphic> GetMaskableGraphic(GameObject p_gameobject)
        {
            List<MaskableGraphic> l_componentList = new List<MaskableGraphic>();
            var l_components = p_gameobject.GetComponents<MaskableGraphic>();
            // Components on the object itself come first in the list, followed by each child's
            // components in sibling order.
            if (l_components != null) l_componentList.AddRange(l_components.ToList());
            // Enumerating a Transform yields only its direct children, so graphics on
            // grandchildren or deeper are never collected or recoloured.
            foreach (Transform l_child in p_gameobject.transform)
            {
                l_components = l_child.GetComponents<MaskableGraphic>();
                if (l_components != null) l_componentList.AddRange(l_components.ToList());
            }
            return l_componentList;
        }

        private static List<MaskableGraphic> GetMaskableGraphicFilteredBy(GameObject p_gameobject, Type[] p_componentType)
        {
            List<MaskableGraphic> l_componentList = GetMaskableGraphic(p_gameobject);
            List<MaskableGraphic> l_filteredComponentList = new List<MaskableGraphic>();
            foreach (MaskableGraphic l_component in l_componentList)
            {
                // This matches the exact runtime type, so listing a base class does not match its
                // subclasses. For example, an Image is kept only if typeof(Image) itself is in the
                // array.
                if (p_componentType.Contains(l_component.GetType()))
                {
                    l_filteredComponentList.Add(l_component);
                }
            }
            return l_filteredComponentList;
        }

        /// <summary>
        /// Color all gameobject and children
        /// </summary>
        /// <param name="p_color"></param>
        public static void Color(this GameObject p_gameobject, Color p_color)
        {
            if (p_gameobject == null) throw new ArgumentNullException("p_gameobject");

            List<MaskableGraphic> l_componentList = GetMaskableGraphic(p_gameobject);
            foreach (MaskableGraphic l_component in l_componentList)
            {
                l_component.color = p_color;
            }
        }

        /// <summary>
        /// Color all gameobject and children filtered by type
        /// </summary>
        /// <param name="p_color"></param>
        public static void ColorFilteredBy(this GameObject p_gameobject, Color p_color, Type[] p_componentType)
        {
            if (p_gameobject == null) throw new ArgumentNullException("p_gameobject");
            if (p_componentType == null) throw new ArgumentNullException("p_componentType");

            // An empty type array yields an empty list, so nothing is recoloured.
            List<MaskableGraphic> l_componentList = GetMaskableGraphicFilteredBy(p_gameobject, p_componentType);
            foreach (MaskableGraphic l_component in l_componentList)
            {
                l_component.color = p_color;
            }
        }
    }
}
