/*
 * Holds the UI references that the hero detail page fills in: icon, name, profile text, liked and
 * disliked dish images, and social controls.
 */
using UnityEngine;
using UnityEngine.UI;
using Tavern.Common;

public class HeroDetailGO : MonoBehaviour
{
    public HeroIcon HeroIcon;
    public Text NameText;
    public Text DescText;
    public Image[] LikeImage;
    public Image[] DislikeImage;
    public Text EditText;
    public Text SocialText;
    public Image SocialIcon;
}
