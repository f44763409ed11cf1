/*
 * Keeps a list of contact laws between pairs of materials and registers itself with the scene
 * manager when injected. Callers find, add and remove laws by list index. On request it finds the
 * scene component and sends each law's client form to it, one at a time and in list order,
 * awaiting each before the next.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Threading.Tasks;
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Bodies/Xde Contact Laws")]
    [System.Obsolete]
    public class XdeContactLaws : MonoBehaviour
    {
        [HideInInspector]
        public List<ContactLaw> laws = new List<ContactLaw>();

        [Inject]
        XsmSceneManager m_scene;

        [Inject]
        void Register()
        {
            m_scene.RegisterContactLaws(this);
        }

        void Reset()
        {
            laws = laws = new List<ContactLaw>();
        }

        public int NumLaws
        {
            get { return laws.Count; }
        }

        /// <summary>
        /// A law is matched only in the order where its materialA sorts first. The string with the
        /// lower string.Compare order is matched against materialA. For FindLaw("steel", "rubber"),
        /// the compare is positive, so the law it finds has materialA "rubber" and materialB
        /// "steel". A law stored with its materials in the other order is not found, and the result
        /// is -1.
        /// </summary>
        public int FindLaw(string materialA, string materialB)
        {
            int val = string.Compare(materialA, materialB);
            for (var i = 0; i < laws.Count; i++)
            {
                if (val <= 0)
                {
                    if (laws[i].materialA == materialA && laws[i].materialB == materialB)
                    {
                        return i;
                    }
                }
                else
                {
                    if (laws[i].materialB == materialA && laws[i].materialA == materialB)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public ContactLaw GetLaw(string materialA, string materialB)
        {
            var id = FindLaw(materialA, materialB);
            if (id >= 0)
                return laws[id];
            return null;
        }

        /// <summary>
        /// No duplicate check is made. The returned index stays valid only until a RemoveLaw at a
        /// lower index shifts the later entries down by one.
        /// </summary>
        public int AddLaw(ContactLaw cl)
        {
            laws.Add(cl);
            return laws.Count - 1;
        }

        public void RemoveLaw(int id)
        {
            // An index outside 0..Count-1 is only logged. Nothing is thrown.
            if (id >= 0 && id < laws.Count)
                laws.RemoveAt(id);
            else
                Debug.LogError("Cannot remove " + id + " law count " + laws.Count);
        }

        async Task RegisterLawsAsync(Component.UCScene uscene)
        {
            for (int i = 0; i < laws.Count; i++)
            {
                var law = laws[i].GetClientLaw();
                await uscene.RegisterContactLaw(law);
            }
        }

        /// <summary>
        /// This is async void, so callers can't await it or catch its exceptions.
        /// ConfigureContactLawsAsync gives them a Task to wait on.
        /// </summary>
        public async void ConfigureContactLaws()
        {
            await ConfigureContactLawsAsync();
        }

        public async Task ConfigureContactLawsAsync()
        {
            // If the loaded scene has no XdeScene, no law is registered and the task still
            // completes normally.
            var scene = FindObjectOfType<XdeScene>();
            if (scene == null)
                return;
            var uscene = scene.UnityComponent as Component.UCScene;
            await RegisterLawsAsync(uscene);
        }
    }
}
