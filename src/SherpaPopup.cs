/*
 * Show pops the Sherpa object from 20% to full scale over 0.125 s with a back-out ease. While that
 * tween runs, the background wears a white material, and the tween's completion callback puts the
 * original back. Show then picks a random tip and animates the level text. UpdateLevelNum first
 * shows the previous level number. After a half-second delay, a 0.175 s tween ends by switching to
 * the current level and playing SherpaClip. All tweens use time-scale-independent updates, so they
 * still play while Time.timeScale is 0.
 */
using System;

using UnityEngine;

public class SherpaPopup : MonoBehaviour
{
    public SpriteText FactText;
    public SpriteText LevelText;

    public GameObject Sherpa;
    public GameObject SherpaBackground;
    public Material SherpaWhiteMat;
    public AudioClip SherpaClip;



    /// <summary>
    /// A static initializer, so the GameState.NOOK choice for its one conditional entry is made
    /// once, when the class is initialized.
    /// </summary>
    private static string[] Facts = { "Equip Rocket Boots to Double jump!",
                                     "Use a Paraglider or a Super Paraglider to quickly cover a lot of ground!",
                                     "Upgrade Survival Skills and upgrade the fun!",
                                     "Buy a Supply Drop to receive a Mystery Store item!",
                                     "Max level cap is now 75!  Your level is your score multiplier!",
                                     "Activate a Rescue Chopper by double tapping anywhere on the screen!",
                                     "Equip the Flare for a 25% chance to call a Rescue Chopper!",
                                     "Equip the Coin Counter and fill the Coin Meter twice as fast!",
                                     "Equip the Construction Hat and every gap will have a 5% chance to be covered by a bridge!",
                                     "Equip the Toboggan to build bridges on snowy ledges!",
                                     "Equip the GPS to show instructional arrows throughout the entire run!",
                                     "Equip the Mining Cart for safe passage of the forest gully!",
                                     "Equip the Kayak for a wild river ride!",
                                     "Equip the Treasure Map and discover a bounty of coins!",
                                     "Equip the Marathon Number for bonus points at meter milestones!",
                                     "Equip the American Eagle and run with a Bonus gathering companion!",
                                     "Use the Hercules beetle to break through the next rock arch obstacle unharmed!",
                                     "Use the Hatchet to cut through the next tree obstacle unharmed!",
                                     "Super Choppers have a longer standby than the Chopper!",
                                     "Gathering coins adds to your high score!",
                                     "When approaching a lane divider, be sure to run a left or right!",
                                     "Golden Grubs are very rare so make sure you collect them during a run!",
                                     GameState.NOOK ? "Spend a Golden Grub on a Supply Drop for a chance to get rare items!" : "Purchase Golden Grubs and Coins for an extra boost.",
                                     "Watch out for stampedes!",
                                     "Look out for hungry bears in rivers!",
                                     "Control is key to gathering all coins in a base jump!",
                                     "Be sure to collect free coins in the coins store!",
                                     "Want an easy run?  Turn on training mode in the options section!",
                                     "Make sure you complete all missions!",
                                     "Don't forget to tell your friends about Survival Run!",
                                     "Like us on Facebook for up to date Survival Run contests and news!",
                                     "Explore the Survival Store to discover tons of game enhancements!" };

    public void Show()
    {

        // Unity's object truth test returns early when Sherpa is unassigned or destroyed. In that
        // case no tip, level or flow update happens.
        if (!Sherpa) 
            return;

        //force white material for sherpa, then swap it back
        Material defaultSherpaMaterial = SherpaBackground.renderer.material;
        SherpaBackground.renderer.material = SherpaWhiteMat;

        const float ShowScaleRatio = 0.2f;

        this.Sherpa.transform.localScale = new Vector3(ShowScaleRatio, ShowScaleRatio, ShowScaleRatio);

        const float animationDuration = 0.125f;

        // TimeScaleIndependentUpdate lets the tween advance while the game is paused at a time
        // scale of 0.
        TweenConfig showTweenConfig = new TweenConfig()
                            .scale(Vector3.one, false)
                            .setEaseType(EaseType.BackOut)
                            .setUpdateType(UpdateType.TimeScaleIndependentUpdate)
                            .onComplete((AbstractTween tween) =>
                                {
                                    // Runs only when the tween completes, so until then the
                                    // background stays white.
                                    SherpaBackground.renderer.material = defaultSherpaMaterial;
                                }
                            );

        //animation
        Go.to(this.Sherpa.transform, animationDuration, showTweenConfig);

        displayRandomFact();

        UpdateLevelNum();

        SessionStats.Instance.UpdateGameFlow(this.name);
    }

    public void displayRandomFact()
    {
        // The integer overload of Random.Range excludes its maximum. The index therefore falls in
        // 0 to Length - 1, and each tip is equally likely.
        FactText.Text = Facts[UnityEngine.Random.Range(0, Facts.Length)];
    }

    private void UpdateLevelNum()
    {
        // At CurrentLevel 5 this shows "4". The callback switches it to "5" about 0.675 s later:
        // the 0.5 s delay plus the 0.175 s tween.
        LevelText.Text = (GameState.Instance.CurrentLevel - 1).ToString();
        
        TweenConfig scaleTweenConfig = new TweenConfig()
                            .scale(Vector3.one, false)
                            .setDelay(0.5f)
                            .setUpdateType(UpdateType.TimeScaleIndependentUpdate)
                            .onComplete((AbstractTween tween) =>
                                {
                                    LevelText.Text = GameState.Instance.CurrentLevel.ToString();
                                    // The level-up sound plays at full volume as the number
                                    // changes.
                                    AudioMgr.Instance.PlayAtVolume(SherpaClip, 1f);
                                }
                            );

        Go.to(LevelText.transform, 0.175f, scaleTweenConfig);
    }
}
