using MelonLoader;
using S1APITemplate.Utils;

[assembly: MelonInfo(typeof(MadmanMod.Core), Constants.ModName, Constants.ModVersion, Constants.ModAuthor)]
[assembly: MelonGame(Constants.Game.Studio, Constants.Game.Name)]

namespace MadmanMod;

// The start: the loader creates it and calls OnUpdate each frame.
public class Core : MelonMod
{
    public override void OnUpdate()
    {
        CheatCode.Tick();
        PlayerAttack.Tick();
        MadmanState.Tick();
        PlayerEffects.Tick();
    }
}
