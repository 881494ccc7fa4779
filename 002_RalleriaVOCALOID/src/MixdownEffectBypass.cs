using System.Collections.Generic;
using System.Linq;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// The mixdown dialogs' "bypass effect plug-ins": while this lives, every audio effect of the
    /// given effect managers is bypassed; disposing it gives each effect back its own bypass state.
    /// </summary>
    public sealed class MixdownEffectBypass : IDisposable
    {
        private readonly List<(WIVSMAudioEffect Effect, bool IsBypassed)> storedStates = new List<(WIVSMAudioEffect, bool)>();

        public MixdownEffectBypass(bool isAudioEffectBypass, IEnumerable<WIVSMEffectManager> effectManagers)
        {
            if (!isAudioEffectBypass)
            {
                return;
            }
            foreach (var effectManager in effectManagers.Where(manager => manager != null))
            {
                for (ulong index = 0; index < effectManager.NumAudioEffect; index++)
                {
                    if (effectManager.GetAudioEffect(index) is WIVSMAudioEffect effect)
                    {
                        storedStates.Add((effect, effect.IsBypassed));
                        effect.SetBypass(true);
                        App.EffectEngine?.EffectBlockOf(effectManager.Parent)?.SetBypass(effect.Id, true);
                    }
                }
            }
        }

        public void Dispose()
        {
            foreach (var (effect, isBypassed) in storedStates)
            {
                effect.SetBypass(isBypassed);
                App.EffectEngine?.EffectBlockOf(effect.Parent?.Parent)?.SetBypass(effect.Id, isBypassed);
            }
            storedStates.Clear();
        }
    }
}
