using System.Collections.Generic;
using UnityEngine;
using System.Threading.Tasks;
using XdeNetwork;
using xde.client.core;
using xde.client;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// It is the generic XDE component unity side interface for XDE_MonoBehaviours
    /// </summary>
    /// <remarks>The component can be each object that has base caracteristic to be exported, have a behaviour and need the interpolation at run-time </remarks>
    public interface IUnityComponent
    {
        /// <summary>
        /// Create method by the IUnityComponent.
        /// </summary>
        void Create();
        /// <summary>
        /// Configure method by IUnityComponent to configure (allocate and specify) the client component XDE side.
        /// </summary>
        void Configure();
        /// <summary>
        /// GenericConfigure method by IUnityComponent to configure (allocate and specify) the  generic client component XDE modes. 
        /// </summary>
        void GenericConfigure();
        /// <summary>
        /// Destroy method by IUnityComponent. It destroys the component
        /// </summary>
        void Destroy();

        /// <summary>
        /// GetBehaviour method by IUnityComponent. It returns the reference of the behaviour associated with the component
        /// </summary>
        XdeBehaviour GetBehaviour();

        /// <summary>
        /// Get or set the client component associated
        /// </summary>
        IClientComponent ICComponent { get; set; }
        /// <summary>
        /// ConfigureBehaviour is a method to configure the behaviour of a client component given an XdeBehaviour and a dictionary with the linked client component-behaviour. 
        /// </summary>
        /// <param name="behaviour">The behaviour to configure</param>
        /// <param name="component">The component to get the configuration from</param>
        /// <param name="map">A "dictionary" whose set of key is the collection of behaviours deriving from XdeBehaviour and their respective C client component as key. Used to configure sub components</param>
        void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map);
        /// <summary> Read method by IUnityComponent to update the monobehaviour in XDE field by specific behaviour and client component configuration</summary>
        void Read();
        /// <summary> Write method by IUnityComponent to update the IClientComponent in XDE field by sunique behaviour and client component configuration</summary>
        void Write();
    }

    /// <summary>
    /// IUnityEditorComponent from IUnityComponent that is specialized for editor mode. It user asynchornous method to upload the client component in XDE
    /// </summary>
    public interface IUnityEditorComponent : IUnityComponent
    {
        /// <summary>
        /// CreateInNoPlayModeAsync is an asynchronous method to create the object in no play mode.
        /// </summary>
        /// <param name="client">The client XDE with the client component attempted to create.</param>
        Task CreateInNoPlayModeAsync(XdeClient client);
        /// <summary>
        /// ConfigureInNoPlayMode is a method to configure the client in no play mode.
        /// </summary>
        void ConfigureInNoPlayMode();
    }

    /// <summary>
    /// It is a super interface that adapt a specific module to be controlled by the editor mode. It extends IUnityEditorComponent, thus not only an asynchronous uploading but also IUnityComponent, such as getting its subcmponents or its name in XDE if super or of the subcomponents and its entity
    /// </summary>
    public interface IUnitySuperComponent : IUnityEditorComponent, IUnityComponent
    {
        /// <summary>
        /// GetSubComponents returns the list of the subcomponents in the system referred by the super component.
        /// </summary>
        List<IClientComponent> GetSubComponents();
        /// <summary>
        /// GetSubEntities is a method to return for each subcompnent of the list of the subcomponents a specific command of its entity
        /// </summary>
        List<string> GetSubEntities();
        /// <summary>
        /// GetSuperName is a method to return the name of the super component to store in XDE client
        /// </summary>
        string GetSuperName();
    }

    /// <summary> Component interface for Velocity Device Component. It simply extend the Device interface to set the specific client client getter </summary>
    public interface IVelocityDeviceComponent : IDeviceComponent
    {
        /// <summary> Get the DeviceComponent of a specific velocity provider in a XDE client </summary>
        VelocityProvider GetDeviceComponent();
    }
    /// <summary> Component interface for Position Device Component. It simply extend the Device interface to set the specific client client getter </summary>
    public interface IPositionDeviceComponent : IDeviceComponent
    {
        /// <summary> Get the DeviceComponent of a specific position provider in a XDE client </summary>
        PositionProvider GetDeviceComponent();
    }
    /// <summary> IDeviceComponent is an interface that is implemented by the component that require the XDE device, so as a mean to manage the reference in Unity. </summary>
    public interface IDeviceComponent : IUnityComponent
    {
        /// <summary> Get the deveice id associated to the component </summary>
        long GetDeviceId();
    }
    /// <summary> Interface declaring the methphods for the components with mesh, as to read their number of vertices or upload in XDE the mesh given the client </summary>
    public interface IMeshComponent : IUnityComponent
    {
        /// <summary> It specifies on how many vertex in total is list the object </summary>
        int VertexCount { get; }
        /// <summary> This method upload th mesh asynchrohonously </summary>
        Task UploadMesh(XdeClient client);
    }
    /// <summary> Adapt the Joint interface for the components, it simply extends IUnityComponent sthore the reference of the joint unity that is going to be managed in XDE Client </summary>
    public interface IJointComponent : IUnityComponent
    {
        /// <summary>
        /// The fully qualified name is used to select xde.client.core.Joint over any other Joint
        /// type in scope.
        /// </summary>
        xde.client.core.Joint Joint { get; }
    }
    /// <summary> Adapt the Unit Joint interface for the components, it simply extends IJointComponent sthore the reference of the unit joint unity that is going to be managed in XDE Client </summary>
    public interface IUnitJointComponent : IJointComponent
    {
        /// <summary>
        /// A more specific view of the joint that the base Joint property already exposes.
        /// </summary>
        UnitJoint UnitJoint { get; }
    }
    /// <summary> Adapt the Serial Hinge joint interface for the components, it simply extends IJointComponent and store the reference of the unit joint unity that is going to be managed in XDE Client </summary>
    public interface ISerialHingeComponent : IJointComponent
    {
        /// <summary>
        /// A scale factor for the serial hinge. Its unit is defined by the implementer.
        /// </summary>
        float JointScale { get; }
    }



}
