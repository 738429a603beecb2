using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Helpers;
using Godot;
using MegaCrit.Sts2.Core.Combat;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Linq;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Powers
{
    /// <summary>
    /// mlewhh: 持有时显示冰蓝色覆盖与漂浮粒子；【弥】或 Mlnl1 增加时按（层数+1）倍追加。
    /// mlewhh: Ice blue overlay and particles while active; Mlyq/Mlnl1 gains are multiplied by (amount + 1).
    /// </summary>
    [RegisterPower]
    // mlewhh: 冷冽 能力
    public class Mlewhh : ModPowerTemplate
    {
        public override PowerType Type => PowerType.Buff;

        public override PowerStackType StackType => PowerStackType.Counter;

        public override PowerAssetProfile AssetProfile =>
            new PowerAssetProfile(
                "res://EVREVEL/ui/powers/mlewhh.png",
                "res://EVREVEL/ui/powers/mlewhh.png"
            );

        /// <summary>
        /// Amount as of the previous change, used to tell appear (0 to above 0), vanish (above 0 to
        /// 0) and resize transitions apart.
        /// </summary>
        private int _lastAmount = 0;

        /// <summary>
        /// 防止追加层数时递归触发 / Prevents recursion while applying extra stacks
        /// </summary>
        private static bool _isApplying;

        /// <summary>
        /// 冰蓝色屏幕覆盖效果节点
        /// Ice blue screen overlay node
        /// </summary>
        private ColorRect? _overlay;

        /// <summary>
        /// 魔法漂浮粒子效果节点
        /// Magic floating particles node
        /// </summary>
        private Node? _particles;

        /// <summary>
        /// 粒子场景路径 / Particle scene path
        /// </summary>
        private const string ParticleScenePath = "res://EVREVEL/scenes/floating_particles.tscn";

        /// <summary>
        /// 预加载的粒子场景 / Preloaded particle scene
        /// </summary>
        private PackedScene? _particleScene;

        /// <summary>
        /// Loads the scene once and keeps it; if loading returns null, no particles are created and
        /// the next call tries again.
        /// </summary>
        private void LoadParticleScene()
        {
            if (_particleScene == null)
            {
                _particleScene = GD.Load<PackedScene>(ParticleScenePath);
            }
        }

        /// <summary>
        /// 创建漂浮粒子效果
        /// Create floating particles effect
        /// </summary>
        private void CreateParticles()
        {
            LoadParticleScene();
            if (_particleScene != null)
            {
                _particles = _particleScene.Instantiate();
                if (_particles != null)
                {
                    NRun.Instance?.GlobalUi.AddChildSafely(_particles);
                }
            }
        }

        /// <summary>
        /// 移除漂浮粒子效果
        /// Remove floating particles effect
        /// </summary>
        private void RemoveParticles()
        {
            // Nodes already out of the tree are left referenced, so a later call can still see
            // them.
            if (_particles != null && _particles.IsInsideTree())
            {
                _particles.QueueFree();
                _particles = null;
            }
        }

        private void RemoveOverlay()
        {
            if (_overlay != null && _overlay.IsInsideTree())
            {
                _overlay.QueueFree();
                _overlay = null;
            }
        }

        public void CleanupAllEffects()
        {
            RemoveOverlay();
            RemoveParticles();
        }

        /// <summary>
        /// Each call makes its own player that frees itself when playback finishes; with no combat
        /// room the player is never added to the tree.
        /// </summary>
        private void PlayDisappearSound()
        {
            var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlsjtzfz.mp3");
            if (stream == null)
            {
                return;
            }

            var player = new AudioStreamPlayer { Stream = stream };
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }

        /// <summary>
        /// When the last hittable enemy dies, the effects are torn down and the power removes
        /// itself, since it only matters within combat.
        /// </summary>
        public override async Task AfterDeath(
            PlayerChoiceContext choiceContext,
            Creature target,
            bool wasRemovalPrevented,
            float deathAnimLength)
        {
            if (target.Side != CombatSide.Enemy)
            {
                return;
            }

            bool anyAliveEnemy = CombatState.HittableEnemies.Any();

            if (!anyAliveEnemy)
            {
                var vfx = NSmokyVignetteVfx.Create(new Color("88aaff"), new Color("88aaff"));
                if (vfx != null)
                {
                    NRun.Instance?.GlobalUi.AddChildSafely(vfx);
                }

                PlayDisappearSound();

                // 淡出覆盖效果，结束后再移除
                // Fade out overlay effect, then remove it
                if (_overlay != null && _overlay.IsInsideTree())
                {
                    // The overlay is freed only after a 0.3 second fade to alpha 0, so it
                    // disappears smoothly instead of vanishing at once.
                    var fadeOutTween = _overlay.CreateTween();
                    fadeOutTween.TweenProperty(_overlay, "color:a", 0f, 0.3f);
                    fadeOutTween.TweenCallback(Callable.From(RemoveOverlay));
                    fadeOutTween = null;
                }
                else
                {
                    _overlay = null;
                }

                RemoveParticles();

                await PowerCmd.Remove(this);

                vfx = null;
            }
        }

        /// <summary>
        /// 监听能力数量变化，播放视觉特效
        /// Listen for power amount changes, play visual effects
        /// </summary>
        /// <param name="choiceContext">选择上下文 / Choice context</param>
        /// <param name="power">能力模型 / Power model</param>
        /// <param name="amount">变化数量 / Change amount</param>
        /// <param name="applier">能力应用者 / Power applier</param>
        /// <param name="cardSource">卡牌来源 / Card source</param>
        public override async Task AfterPowerAmountChanged(
            PlayerChoiceContext choiceContext,
            PowerModel power,
            decimal amount,
            Creature? applier,
            CardModel? cardSource)
        {
            // Reacts only to changes of this power; changes to other powers go on to the
            // multiplier below.
            if (power == this)
            {
                int currentAmount = Amount;
                
                // 从 0 到大于 0：播放出现特效
                // From 0 to greater than 0: play appearance effect
                if (_lastAmount == 0 && currentAmount > 0)
                {
                    var vfx = NSmokyVignetteVfx.Create(new Color("88aaff"), new Color("88aaff"));
                    if (vfx != null)
                    {
                        NRun.Instance?.GlobalUi.AddChildSafely(vfx);
                    }

                    // 添加屏幕覆盖效果
                    _overlay = new ColorRect();
                    // Starts fully transparent so the tween below can fade it in to alpha 0.3.
                    _overlay.Color = new Color(0.53f, 0.66f, 1.0f, 0.0f); // 冰蓝色 / Ice blue
                    // Sized to the visible viewport when it is created; with no run instance the
                    // size is zero.
                    _overlay.Size = NRun.Instance?.GlobalUi.GetViewport().GetVisibleRect().Size ?? Vector2.Zero;
                    _overlay.SizeFlagsHorizontal = Control.SizeFlags.Expand;
                    _overlay.SizeFlagsVertical = Control.SizeFlags.Expand;
                    // Ignoring the mouse keeps the full-screen overlay from blocking clicks on the
                    // UI beneath it.
                    _overlay.MouseFilter = Control.MouseFilterEnum.Ignore;
                    NRun.Instance?.GlobalUi.AddChildSafely(_overlay);
                    
                    // 淡入显示覆盖效果
                    // Fade in overlay effect
                    var fadeInTween = _overlay.CreateTween();
                    fadeInTween.TweenProperty(_overlay, "color:a", 0.3f, 0.5);
                    
                    // 播放漂浮粒子效果
                    // Play floating particles effect
                    CreateParticles();
                    
                    vfx = null;
                    fadeInTween = null;
                }
                // 从大于 0 到 0：播放消散特效
                // From greater than 0 to 0: play disappear effect
                else if (_lastAmount > 0 && currentAmount == 0)
                {
                    PlayDisappearSound();

                    var vfx = NSmokyVignetteVfx.Create(new Color("88aaff"), new Color("88aaff"));
                    if (vfx != null)
                    {
                        NRun.Instance?.GlobalUi.AddChildSafely(vfx);
                    }

                    // 淡出覆盖效果，结束后再清理
                    // Fade out overlay effect, then cleanup after completion
                    if (_overlay != null && _overlay.IsInsideTree())
                    {
                        var fadeOutTween = _overlay.CreateTween();
                        fadeOutTween.TweenProperty(_overlay, "color:a", 0f, 0.3f);
                        // Frees the overlay and the particles only after the fade, so the fade
                        // stays visible.
                        fadeOutTween.TweenCallback(Callable.From(CleanupAllEffects));
                        fadeOutTween = null;
                    }
                    else
                    {
                        CleanupAllEffects();
                    }
                    
                    vfx = null;
                }
                // 数值变化：播放脉冲效果
                // Value change: play pulse effect
                else if (currentAmount > 0 && _overlay != null && _overlay.IsInsideTree())
                {
                    // 根据能力数量调整覆盖透明度
                    // Adjust overlay transparency based on power amount
                    float targetAlpha = Mathf.Clamp(0.2f + (currentAmount * 0.1f), 0.2f, 0.8f);
                    var alphaTween = _overlay.CreateTween();
                    alphaTween.TweenProperty(_overlay, "color:a", targetAlpha, 0.2f);
                    alphaTween = null;
                }
                
                // Updated after every change of this power, including the vanish case, so the next
                // gain plays the appear effect again.
                _lastAmount = currentAmount;
            }

            // 【弥】或 Mlnl1 增加时，追加到（本能力层数+1）倍，_isApplying 防止递归。
            // When Mlyq or Mlnl1 increases, top it up to (amount + 1) times; _isApplying prevents recursion.
            if (_isApplying)
            {
                return;
            }

            // Only the owner's gains of Mlyq or Mlnl1 are multiplied; losses and zero changes are
            // left alone.
            if (!(power is Mlyq) && !(power is Mlnl1))
            {
                return;
            }

            if (power.Owner != Owner)
            {
                return;
            }

            if (amount <= decimal.Zero)
            {
                return;
            }

            int mlewhhAmount = Amount;
            if (mlewhhAmount <= 0)
            {
                return;
            }

            // The gain is raised to (stacks + 1) times by adding the difference, e.g. a gain of 2
            // with 3 stacks becomes 8 by adding 6 more.
            int multiplier = mlewhhAmount + 1;
            int totalAmount = (int)amount * multiplier;
            int extraAmount = totalAmount - (int)amount;
            if (extraAmount <= 0)
            {
                return;
            }

            // Without the flag, the extra stacks applied here would set off this handler again and
            // keep multiplying.
            _isApplying = true;
            try
            {
                await PowerCmd.Apply(
                    choiceContext,
                    power,
                    Owner,
                    extraAmount,
                    applier ?? Owner,
                    cardSource,
                    false);
            }
            finally
            {
                // Reset in finally so a failed apply cannot leave multiplication turned off for
                // good.
                _isApplying = false;
            }
        }
    }
}
