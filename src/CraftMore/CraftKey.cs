using UnityEngine;

namespace CraftMore;

///<summary>Something that changes how many of a recipe you craft at once</summary>
internal class CraftKey
{
  ///<summary>The key that has to be held</summary>
  public readonly KeyCode Key;

  ///<summary>What to craft when it is</summary>
  public readonly CraftMode Mode;

  ///<summary>How many, when Mode is Count</summary>
  public readonly int Count;

  ///<summary>Binds a key to a mode</summary>
  public CraftKey(KeyCode key, CraftMode mode, int count)
  {
    Key = key;
    Mode = mode;
    Count = count;
  }
}
