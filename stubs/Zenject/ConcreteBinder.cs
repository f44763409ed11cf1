// Stand-in for Zenject: the fluent steps of DiContainer.Bind<T>(): To<TConcrete>(), then AsSingle or AsTransient.
namespace Zenject
{
    public class ScopeBinder
    {
        internal readonly DiContainer.Binding m_Binding;
        internal ScopeBinder(DiContainer.Binding binding) { m_Binding = binding; }

        /// <summary>
        /// Unlike Zenject's, these return nothing, so no further fluent step follows.
        /// </summary>
        public void AsSingle() { m_Binding.Single = true; }
        public void AsTransient() { m_Binding.Single = false; }
    }

    public class ConcreteBinder<TContract> : ScopeBinder
    {
        internal ConcreteBinder(DiContainer.Binding binding) : base(binding) { }

        public ScopeBinder To<TConcrete>() where TConcrete : TContract
        {
            m_Binding.Concrete = typeof(TConcrete);
            return this;
        }
    }
}
