/*
 * Plays the ParticleSystem when the bound bool is true and stops it when false.
 */
using UnityEngine;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
    public class ParticleActiveBinding : ComponentBinding<ParticleSystem, bool>
    {
        protected override void OnValueChanged(bool enable) 
		{
            this.SetToggle(enable);
        }

        private void SetToggle(bool enable) 
		{
			if(enable) 
			{
				component.Play();
			}
			else 
			{
				// Stop with default arguments halts emission and lets particles already emitted
				// finish their lifetime.
				component.Stop();
			}
		}
    }
}
