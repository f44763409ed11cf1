/*
 * Sends Moticon insole readings from the XDE client to MoticonSole components, grouped by side.
 * Soles add and remove themselves through Register and Unregister, which keep lists of soles keyed
 * by side. Tick then fetches one frame and copies its left data to every left sole and its right
 * data to every right sole.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using xde_types;
using Zenject;
using XdeNetwork;

namespace RalmeTor.Ergo.Device
{
    public class MoticonManager : IInitializable, ITickable
    {
        [Inject]
        private XsmClient xdeClient;

        public void Initialize()
        {
        }

        /// <summary>
        /// The key is the integer value of the sole side. A key exists only while its list has
        /// soles, because Unregister removes lists that become empty.
        /// </summary>
        private Dictionary<int, List<MoticonSole>> registeredSoles = new Dictionary<int, List<MoticonSole>>();

        public void Register(MoticonSole sole)
        {
            int ssid = (int)sole.soleSide; // Side id
            if (registeredSoles.ContainsKey(ssid))
            {
                // A repeated registration of the same sole is ignored, so each sole is updated
                // once per tick.
                if (!registeredSoles[ssid].Contains(sole))
                {
                    registeredSoles[ssid].Add(sole);
                }
            }
            else
            {
                List<MoticonSole> lstSoles = new List<MoticonSole>();
                lstSoles.Add(sole);
                registeredSoles.Add(ssid, lstSoles);
            }
        }

        public void Unregister(MoticonSole sole)
        {
            int ssid = (int)sole.soleSide; // Side id
            if (registeredSoles.ContainsKey(ssid))
            {
                registeredSoles[ssid].Remove(sole);
                if (registeredSoles[ssid].Count == 0)
                {
                    registeredSoles.Remove(ssid);
                }
            }
        }

        /// <summary>
        /// This frame is reused on every tick as the ref target of get_moticon_frame.
        /// </summary>
        private moticon_frame moticonFrame = new moticon_frame();
        
        public void Tick()
        {
            // If no soles registered : we skip the update...
            if (registeredSoles.Count == 0)
                return;
            
            // We return if state isn't correct
            if (!xdeClient.client.get_moticon_frame(ref moticonFrame))
                return;
    
            // Both sides read from the same fetched frame, so left and right soles get their data
            // from one frame.
            int msid = (int)MoticonSole.MoticonSoleSide.LEFT_SOLE;
            if (registeredSoles.ContainsKey(msid))
            {
                for (int i = 0; i < registeredSoles[msid].Count; i++)
                {                
                    this.UpdateSole(registeredSoles[msid][i], moticonFrame.left_sole); // Left
                }
            }
               
            msid = (int)MoticonSole.MoticonSoleSide.RIGHT_SOLE;
            if (registeredSoles.ContainsKey(msid))
            {
                for (int i = 0; i < registeredSoles[msid].Count; i++)
                {            
                    this.UpdateSole(registeredSoles[msid][i], moticonFrame.right_sole); // Right
                }
            }
        }

        private void UpdateSole(MoticonSole sole, xde_types.moticon_sole xsmSole)
        {
            sole.cop = xsmSole.cop;
            sole.force = xsmSole.force;
        }
    }
}
