/*
 * Drives the post-battle summary card for one unit. SetData copies the unit's name, portrait, HP
 * and MP, level, experience bar, equipped book and status icons into the widgets, and scales the
 * experience gain. PlayTween then slides and fades the card in, and PlayLevelUp animates the gain,
 * split between the book's counter and the character's bar. The bar can wrap through several
 * levels, and each wrap calls OnLeveUp to redraw level, HP and MP and flash the arrows. The
 * animations change only what is displayed: the character's stored experience and level are read
 * here, never written. SetData must run before either tween method, and TestTween shows PlayTween
 * followed by PlayLevelUp.
 */
using DG.Tweening;
using Fenratro.Audio;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Utility;


using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    public class WgUnitSummary : MonoBehaviour
    {
        /// <summary>
        /// Horizontal offset, in anchored units, that the card's parts start from before sliding
        /// back to x = 0.
        /// </summary>
        private const float initialRelativeX = 50f;
        private const float tweenMoveXDuration = .3f;
        private const float delayTime = .1f;
        /// <summary>
        /// Seconds to fill one whole level's bar; partial fills take a proportional share, so half
        /// a bar takes 1.5 seconds, while the book counter always runs the full 3 seconds.
        /// </summary>
        private const float expAddDurationPerLevel = 3f;
        /// <summary>
        /// Length of the level-up arrow and badge fades, also reused as the 0.2 second start delay
        /// of the HP/MP block in PlayTween.
        /// </summary>
        private const float levelUpArrowDuration = 0.2f;

        [SerializeField]
        private Image background;

        [Header("Property View")]
        [SerializeField]
        private Image portrait;

        [SerializeField]
        private Text unitName;

        [SerializeField]
        private Text textHp;

        [SerializeField]
        private Text textMp;

        [SerializeField]
        private Text level;

        [SerializeField]
        private WgFilled exp;

        [SerializeField]
        private Text bookName;

        [SerializeField]
        private Text bookExp;

        [SerializeField]
        private Image skillUp;

        [SerializeField]
        private Image injured;

        [SerializeField]
        private Image wounded;

        [SerializeField]
        private Image poisoned;

        [SerializeField]
        private Image levelUp;

        [Header("Tween")]
        [SerializeField]
        private RectTransform tweenName;

        [SerializeField]
        private RectTransform tweenProperty;

        [SerializeField]
        private RectTransform tweenExp;

        [SerializeField]
        private Image[] tweenLevelUpArrow;

        [SerializeField]
        private RectTransform tweenBook;

        [SerializeField]
        private RectTransform tweenBookNew;

        /// <summary>
        /// Set by SetData and read by every tween and callback, so none of them work before it
        /// runs.
        /// </summary>
        private Character character;
        /// <summary>
        /// Plays repeating while the bar fills, and is stopped when that sequence completes or in
        /// OnDestroy.
        /// </summary>
        private SoundEffect expSound = new SoundEffect("BattleAddExp");
        private SoundEffect levelUpSound = new SoundEffect("BattleLevelUp");
        private SoundEffect newSkillSound = new SoundEffect("BattleNewSkill");

        /// <summary>
        /// Experience gain after the character's factor; PlayLevelUp splits it between the book and
        /// the character.
        /// </summary>
        private int addExp;
        /// <summary>
        /// True when HP is above a quarter of max; PlayTween colours the text white then, red
        /// otherwise.
        /// </summary>
        private bool hpValue;
        private bool mpValue;
        private int currentExp;

        public void SetData(BattleUnit unit, int addExp)
        {
            character = unit.Character;
            unitName.text = unit.Name;
            portrait.sprite = character.HeadSprite;

            // With MaxHP 200, an HP of 50 is not above 50, so the flag is false and the text turns
            // red.
            hpValue = unit.HP > unit.MaxHP * 0.25f;
            mpValue = unit.MP > unit.MaxMP * 0.25f;
            textHp.text = $"{unit.HP} / {unit.MaxHP}";
            textMp.text = $"{unit.MP} / {unit.MaxMP}";

            level.text = character.Level.ToString();
            exp.SetValue(character.Exp, character.MaxExp);
            // The null-conditional chain leaves the text null when no book is equipped.
            bookName.text = unit[EquipType.Book]?.Item?.Name;

            // The book's experience before this fight's share, which is added when the summary ends.
            currentExp = character.LearningSkillNode?.CurrentExp ?? 0;
            bookExp.text = currentExp.ToString();
            injured.gameObject.SetActive(unit.Injured > 0);
            wounded.gameObject.SetActive(unit.Wounded > 0);
            poisoned.gameObject.SetActive(unit.Poisoned > 0);

            // This reassigns the parameter, not the field: a gain of 10 with a factor of 1.25
            // gives 12.5, rounded up to 13, which the next line stores.
            addExp = Mathf.CeilToInt(addExp * character.GetExpFactor());
            this.addExp = addExp;
        }

        /// <summary>
        /// Every element is first pushed right and made transparent, then the returned sequence
        /// slides each back to anchored x = 0 and fades it in; the targets are absolute, so the
        /// elements must rest at x = 0. The inner sequences are joined, so they run together,
        /// staggered by delays of 0, 0.1, 0.2, 0.3 and 0.4 seconds.
        /// </summary>
        public Sequence PlayTween()
        {
            portrait.rectTransform.anchoredPosition += Vector2.right * initialRelativeX;
            tweenName.anchoredPosition += Vector2.right * initialRelativeX;
            tweenProperty.anchoredPosition += Vector2.right * initialRelativeX;
            tweenExp.anchoredPosition += Vector2.right * initialRelativeX;
            tweenBook.anchoredPosition += Vector2.right * initialRelativeX;
            portrait.color = new Color(1, 1, 1, 0);
            tweenName.GetComponent<CanvasGroup>().alpha = 0;
            tweenProperty.GetComponent<CanvasGroup>().alpha = 0;
            tweenExp.GetComponent<CanvasGroup>().alpha = 0;
            tweenBook.GetComponent<CanvasGroup>().alpha = 0;
            tweenBookNew.GetComponent<CanvasGroup>().alpha = 0;

            // These reuse the portrait's transparent white, so the level-up and skill-up badges
            // stay hidden until their own fades run; only the background fades back in below.
            levelUp.color = portrait.color;
            skillUp.color = portrait.color;
            background.color = portrait.color;

            textHp.color = hpValue ? Color.white : Color.red;
            textMp.color = mpValue ? Color.white : Color.red;
            level.color = Color.white;

            return DOTween.Sequence()
                .Join(background.DOFade(1, tweenMoveXDuration))
                .Join(DOTween.Sequence()
                    .Join(portrait.rectTransform.DOAnchorPosX(0, tweenMoveXDuration))
                    .Join(portrait.DOFade(1, tweenMoveXDuration)))
                .Join(DOTween.Sequence()
                    .Join(tweenName.DOAnchorPosX(0, tweenMoveXDuration))
                    .Join(tweenName.GetComponent<CanvasGroup>().DOFade(1, tweenMoveXDuration))
                    .SetDelay(delayTime))
                .Join(DOTween.Sequence()
                    .Join(tweenProperty.DOAnchorPosX(0, tweenMoveXDuration))
                    .Join(tweenProperty.GetComponent<CanvasGroup>().DOFade(1, tweenMoveXDuration))
                    .SetDelay(levelUpArrowDuration))
                .Join(DOTween.Sequence()
                    .Join(tweenExp.DOAnchorPosX(0, tweenMoveXDuration))
                    .Join(tweenExp.GetComponent<CanvasGroup>().DOFade(1, tweenMoveXDuration))
                    .SetDelay(tweenMoveXDuration))
                .Join(DOTween.Sequence()
                    .Join(tweenBook.DOAnchorPosX(0, tweenMoveXDuration))
                    .Join(tweenBook.GetComponent<CanvasGroup>().DOFade(1, tweenMoveXDuration))
                    .SetDelay(0.4f));
        }

        /// <summary>
        /// Splits the gain: the book gets the rate share rounded up and the character the rest. For
        /// example, a gain of 13 at rate 0.3 gives the book ceil(3.9) = 4 and the bar 9. Both
        /// counters animate in parallel, and on completion the new book total is checked for newly
        /// active skills.
        /// </summary>
        public Sequence PlayLevelUp()
        {
            var currentBookExp = currentExp;
            var destBookExp = currentBookExp + Mathf.CeilToInt(addExp * Game.PlayData.SkillExpDistributionRate);
            var skillLevelUp = addExp - (destBookExp - currentBookExp);

            return DOTween.Sequence()
                .Join(PlayExp(skillLevelUp))
                .Join(DOTween.To(() => currentBookExp, (int n) =>
                {
                    bookExp.text = n.ToString();
                }, destBookExp, expAddDurationPerLevel))
                .OnComplete(() => OnLearnSkillNew(destBookExp));
        }

        /// <summary>
        /// Play exp animation 如果經驗值超出當前階段最高經驗，則自動換等級
        /// </summary>
        /// <param name="addExp"></param>
        /// <returns></returns>
        private Tween PlayExp(int addExp)
        {
            Sequence expPeriodSequence = DOTween.Sequence();
            // Below the level threshold one tween fills part of the bar; Exp 20, gain 50 and
            // MaxExp 100 run the bar from 20 to 70 over 3 × 50 / 100 = 1.5 seconds.
            if (character.Exp + addExp < character.MaxExp)
            {
                float duration = expAddDurationPerLevel * addExp / character.MaxExp;
                expPeriodSequence.Join(DOTween.To(() => character.Exp, (int n) =>
                {
                    exp.SetValue(n);
                }, character.Exp + addExp, duration));
            }
            else
            {
                // Otherwise the gain crosses at least one level. The code fills the current bar to
                // the top, then one full bar per further level, then a partial last bar, all
                // appended so they play one after another.
                var lv = character.Level;
                var currentLevelUpNeedExp = character.MaxExp - character.Exp;
                float duration = expAddDurationPerLevel * currentLevelUpNeedExp / character.MaxExp;
                Logger.Log(duration);

                expPeriodSequence.Append(DOTween.To(() => character.Exp, (int n) =>
                {
                    exp.SetValue(n);
                }, character.MaxExp, duration).OnComplete(() => OnLeveUp(character.Level + 1)));

                addExp -= currentLevelUpNeedExp;
                lv += 1;
                // Requirements for later levels come from GetMaxExpByLevel, since character.MaxExp
                // still describes the current level.
                currentLevelUpNeedExp = character.GetMaxExpByLevel(lv);

                // The test is strict, so a remainder exactly equal to the next requirement leaves
                // the loop and is drawn by the last tween as a full bar without a level-up call.
                while (addExp > currentLevelUpNeedExp)
                {
                    // Copies are captured because the lambdas run later, after
                    // currentLevelUpNeedExp and lv have moved on; capturing those variables would
                    // give every tween their final values.
                    int refLevelUpNeedExp = currentLevelUpNeedExp;
                    var one = DOTween.To(() => 0, (int n) =>
                    {
                        exp.SetValue(n, refLevelUpNeedExp);
                    }, refLevelUpNeedExp, expAddDurationPerLevel);

                    addExp -= currentLevelUpNeedExp;
                    lv += 1;
                    currentLevelUpNeedExp = character.GetMaxExpByLevel(lv);
                    int refLevel = lv;
                    one.OnComplete(() => OnLeveUp(refLevel));
                    expPeriodSequence.Append(one);
                }
                // Example: Exp 80, MaxExp 100, gain 150 and a next requirement of 120 fill 80 to
                // 100 and leave 130. Then one full bar of 120 plays with a level-up, and finally
                // 10 of the following level's bar.
                float lastDuration = expAddDurationPerLevel * addExp / currentLevelUpNeedExp;
                int lastExp = currentLevelUpNeedExp;
                expPeriodSequence.Append(DOTween.To(() => 0, (int n) =>
                {
                    exp.SetValue(n, lastExp);
                }, addExp, lastDuration));
            }
            // In the level-up branch addExp now holds only the last bar's remainder, so when that
            // is zero the fill sound is not attached at all.
            if (addExp != 0)
            {
                expPeriodSequence.OnStart(() => expSound.PlayRepeat());
                expPeriodSequence.OnComplete(() => expSound.Stop());
            }
            return expPeriodSequence;
        }

        [Button]
        public void Test()
        {
        }

        [Button]
        public void TestTween()
        {
            // Shows the intended order: the entrance, then the experience animation appended after
            // it.
            PlayTween().Append(PlayLevelUp());
        }

        /// <summary>
        /// 當學習到新技能時會動畫提示
        /// </summary>
        /// <param name="value"></param>
        private void OnLearnSkillNew(int value)
        {
            // CurrentActiveCount is given the book's experience after this fight; a positive
            // result shows the new marker and flashes the skill-up badge once.
            if (character.SkillTree.CurrentActiveCount(value) > 0)
            {
                var seq = DOTween.Sequence();
                seq.Join(tweenBookNew.GetComponent<CanvasGroup>().DOFade(1, levelUpArrowDuration))

                    .Append(skillUp.DOFade(1, levelUpArrowDuration))
                    .Append(skillUp.DOFade(0, levelUpArrowDuration))
                    .Join(skillUp.transform.DOScaleY(1.3f, levelUpArrowDuration));
                seq.Play();
                newSkillSound.PlayOnce();
            }
        }

        /// <summary>
        /// Runs from the tween callbacks with the level just reached, which can be above
        /// character.Level because the character itself is not changed here. HP and MP are
        /// projected from the stored max plus per-level growth times the levels gained: max 200,
        /// growth 15 and two levels gained give 230, shown as full.
        /// </summary>
        private void OnLeveUp(int level)
        {
            this.level.text = level.ToString();
            this.level.color = Color.green;
            exp.SetValue(0, character.GetMaxExpByLevel(level));
            int maxHP = (character.Data[CharacterProperty.MaxHP].Value +
                (level - character.Level) * character.GetMaxHpByLevel());
            textHp.text = $"{maxHP} / {maxHP}";
            textHp.color = Color.green;
            int maxMp = (character.Data[CharacterProperty.MaxMP].Value +
                (level - character.Level) * character.GetMaxMpByLevel());
            textMp.text = $"{maxMp} / {maxMp}";
            textMp.color = Color.green;

            // Each arrow is dropped 20 units and made transparent, then slides up to y = 0 while
            // fading in, so a second level-up restarts the same motion.
            for (int i = 0; i < tweenLevelUpArrow.Length; i++)
            {
                var col = tweenLevelUpArrow[i].color;
                col.a = 0;
                tweenLevelUpArrow[i].rectTransform.anchoredPosition += Vector2.down * 20;
                tweenLevelUpArrow[i].color = col;
                tweenLevelUpArrow[i].rectTransform.DOAnchorPosY(0, levelUpArrowDuration);
                tweenLevelUpArrow[i].DOFade(1, levelUpArrowDuration)
                    .SetLoops(0, LoopType.Yoyo);
            }
            // The badge fades in, then grows to 1.3 vertically while fading out; resetting the
            // scale on start keeps repeated level-ups from starting at the grown size.
            DOTween.Sequence()
                .Join(levelUp.DOFade(1, levelUpArrowDuration))
                .Append(levelUp.transform.DOScaleY(1.3f, levelUpArrowDuration))
                .Join(levelUp.DOFade(0, levelUpArrowDuration))
                .OnStart(() => levelUp.transform.localScale = Vector3.one).Play();
            levelUpSound.PlayOnce();
        }

        /// <summary>
        /// Stops the sounds, including the repeating fill sound, if the card is destroyed
        /// mid-animation.
        /// </summary>
        private void OnDestroy()
        {
            expSound.Stop();
            levelUpSound.Stop();
            newSkillSound.Stop();
        }
    }
}
