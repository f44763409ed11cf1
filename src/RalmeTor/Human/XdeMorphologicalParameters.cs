/*
 * Holds a human's morphological parameters in editable serialized form and converts them to and
 * from the library's morphological_parameters struct, clamping negative values to zero on the way
 * out. The nested UnityMorphoParameters carries 21 lengths, heights and masses. The outer
 * component owns an instance of it, plus whole-body mass, stature and XML file paths. File
 * generation and parameter updates go through the injected UCMorphologicalParameters when it has a
 * client component. When it does not, file generation falls back to the resolve-time component run
 * inside a local server.
 */
using System;
using UnityEngine;
using Zenject;
using xde;
using xde_types.human;
using RalmeTor.Human.Component;

using xde.client.core;
using System.Threading.Tasks;
using RalmeTor.Core.Component;

namespace RalmeTor.Human
{
    [AddComponentMenu("XDE/Human/Xde Morphological Parameters")]
    public class XdeMorphologicalParameters : Core.XdeSuperBehaviour, Core.IXdeEditorBehaviour
    {
        /// <summary>
        /// Plain serializable holder, so Unity stores and shows the 21 values; all of them carry
        /// the same Bounds attribute.
        /// </summary>
        [Serializable]
        public class UnityMorphoParameters
        {
#region Height Variables

            [Core.Bounds(0, true)]
            public double topHead;
#endregion

#region Length Variables
            [Core.Bounds(0, true)]
            public double footLength;
            [Core.Bounds(0, true)]
            public double armSpan;

            [Core.Bounds(0, true)]
            public double ankleHeight;
            [Core.Bounds(0, true)]
            public double kneeHeight;
            [Core.Bounds(0, true)]
            public double hipHeight;
            [Core.Bounds(0, true)]
            public double hipWidth;
            [Core.Bounds(0, true)]
            public double shoulderHeight;
            [Core.Bounds(0, true)]
            public double upperArmLength;
            [Core.Bounds(0, true)]
            public double forearmLength;
            [Core.Bounds(0, true)]
            public double handLength;
#endregion

#region MassVariables
            [Core.Bounds(0, true)]
            public double headMass;
            [Core.Bounds(0, true)]
            public double handMass;
            [Core.Bounds(0, true)]
            public double forearmMass;
            [Core.Bounds(0, true)]
            public double upperArmMass;
            [Core.Bounds(0, true)]
            public double footMass;
            [Core.Bounds(0, true)]
            public double shankMass;
            [Core.Bounds(0, true)]
            public double thighMass;
            [Core.Bounds(0, true)]
            public double upperTrunkMass;
            [Core.Bounds(0, true)]
            public double middleTrunkMass;
            [Core.Bounds(0, true)]
            public double lowerTrunkMass;
#endregion

            /// <summary>
            /// Each field passes through GetPositiveValue on its own, so one warning is logged per
            /// negative field. For example, armSpan -0.2 and footMass -1 give two warnings and both
            /// become 0 in the result, while this object keeps its negative values.
            /// </summary>
            public xde_types.human.morphological_parameters FromUnityToXsmParams()
            {
                xde_types.human.morphological_parameters out_params = new xde_types.human.morphological_parameters
                {
                    topHead = XdeMorphologicalParameters.GetPositiveValue(this.topHead),
                    footLength = XdeMorphologicalParameters.GetPositiveValue(this.footLength),
                    armSpan = XdeMorphologicalParameters.GetPositiveValue(this.armSpan),
                    ankleHeight = XdeMorphologicalParameters.GetPositiveValue(this.ankleHeight),
                    kneeHeight = XdeMorphologicalParameters.GetPositiveValue(this.kneeHeight),
                    hipHeight = XdeMorphologicalParameters.GetPositiveValue(this.hipHeight),
                    hipWidth = XdeMorphologicalParameters.GetPositiveValue(this.hipWidth),
                    shoulderHeight = XdeMorphologicalParameters.GetPositiveValue(this.shoulderHeight),
                    upperArmLength = XdeMorphologicalParameters.GetPositiveValue(this.upperArmLength),
                    forearmLength = XdeMorphologicalParameters.GetPositiveValue(this.forearmLength),
                    handLength = XdeMorphologicalParameters.GetPositiveValue(this.handLength),
                    headMass = XdeMorphologicalParameters.GetPositiveValue(this.headMass),
                    handMass = XdeMorphologicalParameters.GetPositiveValue(this.handMass),
                    forearmMass = XdeMorphologicalParameters.GetPositiveValue(this.forearmMass),
                    upperArmMass = XdeMorphologicalParameters.GetPositiveValue(this.upperArmMass),
                    footMass = XdeMorphologicalParameters.GetPositiveValue(this.footMass),
                    shankMass = XdeMorphologicalParameters.GetPositiveValue(this.shankMass),
                    thighMass = XdeMorphologicalParameters.GetPositiveValue(this.thighMass),
                    upperTrunkMass = XdeMorphologicalParameters.GetPositiveValue(this.upperTrunkMass),
                    middleTrunkMass = XdeMorphologicalParameters.GetPositiveValue(this.middleTrunkMass),
                    lowerTrunkMass = XdeMorphologicalParameters.GetPositiveValue(this.lowerTrunkMass)
                };

                return out_params;
            }

            /// <summary>
            /// Straight copy with no clamping, so negative values coming back are kept. A round
            /// trip out through FromUnityToXsmParams and back here turns any negative field into 0.
            /// </summary>
            public void FromXsmToUnityParams(xde_types.human.morphological_parameters morphoParams)
            {
                this.topHead = morphoParams.topHead;
                this.footLength = morphoParams.footLength;
                this.armSpan = morphoParams.armSpan;
                this.ankleHeight = morphoParams.ankleHeight;
                this.kneeHeight = morphoParams.kneeHeight;
                this.hipHeight = morphoParams.hipHeight;
                this.hipWidth = morphoParams.hipWidth;
                this.shoulderHeight = morphoParams.shoulderHeight;
                this.upperArmLength = morphoParams.upperArmLength;
                this.forearmLength = morphoParams.forearmLength;
                this.handLength = morphoParams.handLength;
                this.headMass = morphoParams.headMass;
                this.handMass = morphoParams.handMass;
                this.forearmMass = morphoParams.forearmMass;
                this.upperArmMass = morphoParams.upperArmMass;
                this.footMass = morphoParams.footMass;
                this.shankMass = morphoParams.shankMass;
                this.thighMass = morphoParams.thighMass;
                this.upperTrunkMass = morphoParams.upperTrunkMass;
                this.middleTrunkMass = morphoParams.middleTrunkMass;
                this.lowerTrunkMass = morphoParams.lowerTrunkMass;
            }
        }

        //  Resources
        [Inject] private UCMorphologicalParameters m_component;
        /// <summary>
        /// Set only by GetComponentForResolve; GenerateMorphoParamsFileAsync reads it when no
        /// client component is connected.
        /// </summary>
        private UCMorphologicalParameters m_component_for_resolve = null;

        //  Variables
        public UnityMorphoParameters internalParams;

        /// <summary>
        /// Whole-body mass default. It is separate from internalMass, which is the value TotalMass
        /// reports.
        /// </summary>
        [HideInInspector]
        [Core.Bounds(0, true)]
        public double mass = 50;

        /// <summary>
        /// Stature default; TotalHeight does not read it and instead reports
        /// internalParams.topHead.
        /// </summary>
        [HideInInspector]
        [Core.Bounds(0, true)]
        public double stature = 1.7;

        [HideInInspector]
        public string xmlFile = "";

        [HideInInspector]
        public string xmlOutputFile = "";

        /// <summary>
        /// Backing value for the write-only InternalMass and the read-only TotalMass. Its default
        /// matches mass, but nothing in this class keeps the two equal.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private double internalMass = 50;
        public xde_types.human.morpho_parameters_generator generatorMode;


        public override Core.Component.IUnityComponent UnityComponent { get { return m_component; } }
        public UCMorphologicalParameters Component { get { return m_component; } }
        public UCMorphologicalParameters ComponentForResolve { get { return m_component_for_resolve; } }

        [Inject]
        private void Register ()
        {
            if (Core.XdeBehaviour.EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        /// <summary>
        /// True only when the injected component exists and has a client component; both async
        /// entry points branch on it.
        /// </summary>
        private bool HasComponent()
        {
            return m_component != null && m_component.ClientComponent != null;
        }

        #region Internal_Functions

        public Core.Component.IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCMorphologicalParameters();
            m_component_for_resolve.RegisterBehaviour(this);

            return m_component_for_resolve;
        }

        public xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        /// <summary>
        /// This behaviour contributes no super component and, below, an empty dependency array to
        /// the resolve step.
        /// </summary>
        public override Core.Component.IUnitySuperComponent GetSuperComponentForResolve()
        {
            return null;
        }

        public override Core.IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            return new Core.IXdeEditorBehaviour[0];
        }

        #endregion

        /// <summary>
        /// Wrapper for callers that cannot await. Because it is async void, an exception from the
        /// task is not returned to the caller.
        /// </summary>
        public async void GenerateMorphoParamsFile()
        {
            await GenerateMorphoParamsFileAsync();
        }

        public async Task GenerateMorphoParamsFileAsync()
        {
            if (HasComponent())
            {
                await m_component.GenerateMorphoParamsFileAsync(xmlOutputFile);
            }
            else
            {
                // Fallback path: the lambda reads m_component_for_resolve and xmlOutputFile only
                // when the local server invokes it. GetComponentForResolve must therefore have run
                // before that point.
                await RunInLocalServerAsync(() => m_component_for_resolve.GenerateMorphoParamsFileAsync(xmlOutputFile));
            }
        }

        /// <summary>
        /// Total height is taken from the topHead value alone.
        /// </summary>
        public double TotalHeight
        {
            get { return this.internalParams.topHead; }
        }

        /// <summary>
        /// Write-only; the stored value is read back through TotalMass.
        /// </summary>
        public double InternalMass
        {
            set { this.internalMass = value; }
        }

        public double TotalMass
        {
            get { return this.internalMass; }
        }

        /// <summary>
        /// Zero and positive values pass through unchanged; negative values become 0 with a
        /// warning. NaN fails the &lt; 0 test and is returned as is.
        /// </summary>
        public static double GetPositiveValue (double value)
        {
            if (value < 0)
            {
                Debug.LogWarning("Morphological param cannot be negative. Using 0 instead.");
                return 0;
            }

            return value;
        }

        /// <summary>
        /// Async void wrapper around UpdateParamsAsync, for callers that cannot await it.
        /// </summary>
        public async void UpdateParams()
        {
            await UpdateParamsAsync();
        }

        /// <summary>
        /// Does nothing and completes at once when no client component is connected. Unlike file
        /// generation, there is no local-server fallback.
        /// </summary>
        public async Task UpdateParamsAsync()
        {
            if (HasComponent())
            {
                await m_component.UpdateParamsAsync();
            }
        }
    }
}
