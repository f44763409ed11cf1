/*
 * Builds the default editor layout from seven built-in windows. Each window is first created
 * through the window manager, which also returns its descriptor. Nested two-way LayoutInfo splits
 * then arrange the windows into three columns, and the ratio given to each split sets the space it
 * shares out.
 */
using System;
using Battlehub.RTCommon;
using Battlehub.UIControls.DockPanels;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    public static class WindowManagerExt
    {
        public static LayoutInfo GetBuiltInDefaultLayout(this IWindowManager p_wm)
        {
			// Each call returns the window's descriptor and its instantiated object. The
			// descriptor's header and icon are reused below for the window's layout entry, and the
			// third out value is discarded.
			p_wm.CreateWindow(RuntimeWindowType.Scene.ToString(), out WindowDescriptor scene, out GameObject sceneObj, out bool _);
			p_wm.CreateWindow(RuntimeWindowType.Game.ToString(), out WindowDescriptor game, out GameObject gameObj, out _);
			p_wm.CreateWindow(RuntimeWindowType.Inspector.ToString(), out WindowDescriptor inspector, out GameObject inspectorObj, out _);
			p_wm.CreateWindow(RuntimeWindowType.Console.ToString(), out WindowDescriptor console, out GameObject consoleObj, out _);
			p_wm.CreateWindow(RuntimeWindowType.Hierarchy.ToString(), out WindowDescriptor hierarchy, out GameObject hierarchyObj, out _);
			p_wm.CreateWindow(RuntimeWindowType.Project.ToString(), out WindowDescriptor project, out GameObject projectObj, out _);
			p_wm.CreateWindow(RuntimeWindowType.Animation.ToString(), out WindowDescriptor animation, out GameObject animationObj, out _);
			// Layout setups distributes windows such that they are optimally visible
			LayoutInfo info = 
                new LayoutInfo(false,
                    new LayoutInfo(false,
                        new LayoutInfo(
                            isVertical: true,
                            p_wm.CreateLayoutInfo(inspectorObj.transform, inspector.m_header, inspector.m_icon), 
                            p_wm.CreateLayoutInfo(consoleObj.transform, console.m_header, console.m_icon), 0.5f),
                        new LayoutInfo(
                            isVertical: true,
                            p_wm.CreateLayoutInfo(sceneObj.transform, scene.m_header, scene.m_icon),
                            new LayoutInfo(
                                p_wm.CreateLayoutInfo(gameObj.transform, game.m_header, game.m_icon), 
                                p_wm.CreateLayoutInfo(animationObj.transform, animation.m_header, animation.m_icon)), 0.75f), 0.25f),
                        new LayoutInfo(
                            isVertical: true,
                            p_wm.CreateLayoutInfo(hierarchyObj.transform, hierarchy.m_header, hierarchy.m_icon), 
                            p_wm.CreateLayoutInfo(projectObj.transform, project.m_header, project.m_icon), 0.5f), 0.75f);

            // The outer split gives 0.75 to its first child, and inside that the inspector/console
            // column gets 0.25. So that column takes 0.1875 of the width, the scene column 0.5625,
            // and hierarchy/project the remaining 0.25.
            return info;
        }
    }
}
