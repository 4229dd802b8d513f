using System;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky._Old.Checkpoint;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.Events;


public class TimeTrialFlag : TriggerOnPlayerTrigger
{

  public const string BestRunTimeKey = "time_trial_flag_best_time";
  public const string LastRunTimeKey = "time_trial_flag_last_time";
    
  public static TimeTrialFlag First { get; private set; }

  public static TimeTrialFlag Last { get; private set; }

  public static TimeTrialFlag Current { get; private set; }

  public TimeTrialFlag Previous;
  
  public TimeTrialFlag Next;
  
  public TimeTrialFlag ForcedNext;
  
  public GameObject Visual;

  public GameObject LastObjectVisual;

  public bool IsEntranceLink;

  [Tooltip("Only allows a foxhole or teleporter to link to this")]
  public bool OnlySpecialLink;

  public string CollectEffect;

  public string CollectEffect2;

  public string FaultCollectEffect;

  public string TrophyCollectEffect;
  
  public string AppearEffect;

  public Renderer _renderer;
  
  public string ColorPropertyName = "_Color";
  
  public Color FirstColor = Color.green;
  
  public Color MiddleColor = Color.yellow;
  
  public Color LastColor = Color.red;

  private bool _collected;

  private static GameObject _activeText;

  private string _bestTimeID;

  private string _lastTimeID;

  private bool _wasCurrent;

  private bool _visualEnabled = false;

  // Currently used mainly by visuals
  // Used in situations where this flag can't be collected with the current flag visible
  //   such as when an enemy would block your path
  public bool TimeCanBePaused
  {
    get
    {
      if(Last == this || Next == Last || IsEntranceLink)
      {
        return true;
      }

      FoxHole foxhole = this.GetComponent<FoxHole>();
      if(foxhole != null)
      {
        return true;
      }
     
      return false;
    }
  }

  public bool PausesTimeOnCollect
  {
    get
    {
      if(Last == this || IsEntranceLink)
      {
        return true;
      }

      FoxHole foxhole = this.GetComponent<FoxHole>();
      if(foxhole != null && foxhole.CanBeEntered)
      {
        return true;
      }

      return false;
    }
  }
  
  public bool VisualEnabled 
  {
    get 
    {
      return _visualEnabled;
    }
    private set
    {
      if(_visualEnabled != value)
      {
        EnableChain(this);
      }
    }
  }
  
  public static void ShowText(string toShow)
  {
    if(Melbetix.SuperLucky.Gameplay.Player.PlayerController.Instance == null)
    {
      return;
    }

    if(_activeText != null)
    {
      Destroy(_activeText);
    }
    
    _activeText = Score.Show(toShow, 
      Melbetix.SuperLucky.Gameplay.Player.PlayerController.Instance.transform.position, 
      Color.white, 
      1.0f,
      followPlayer: true);
  }
  
  void SetColor(Color color)
  {
    if(_renderer == null)
    {
      return;
    }
    
    _renderer.material.SetColor(ColorPropertyName, color);
  }
  
  private void EnableChain(TimeTrialFlag flag)
  {
    while(flag != null)
    {
      flag._visualEnabled = true;
      flag.UpdateVisuals();
      if(flag.IsEntranceLink || flag.GetComponent<FoxHole>() != null || flag.GetComponent<TeleportPlatform>() != null)
      {
        return;
      }
      flag = flag.Next;
    }
  }
  
  private void UpdateVisuals()
  {
    if(Game.ActiveMode is TimeTrialModeController == false)
    {
      _visualEnabled = false;
    }
    else
    {
      _visualEnabled = true;
    }

    if(Next == null && _collected == false)
    {
      Last = this;
    }
    
    bool isLast = Last == this 
                  && TimeTrialModeController.IsCurrentLevelLastInSequence();
    
    Color desiredColor = MiddleColor;
    if(Current == this)
    {
      desiredColor = FirstColor;
      if(_wasCurrent == false)
      {
        _wasCurrent = true;
        EffectUtil.PlayEffect(this, AppearEffect, false, false);
      }
    }
    else if(Last == this || TimeCanBePaused)
    {
      desiredColor = LastColor;
      _wasCurrent = false;
    }
    else
    {
      _wasCurrent = false;
    }

    if(Current == null)
    {
      _visualEnabled = false;
    }     
    else if(Current != this && Current.Next != this)
    {
      _visualEnabled = false;
    }

    SetColor(desiredColor);
    if(LastObjectVisual != null)
    {
      LastObjectVisual.SetActive(isLast && _visualEnabled);
    }
    if(Visual != null)
    {
      Visual.SetActive(!isLast && _visualEnabled);
    }

    if(_visualEnabled && Next != null)
    {
      Next.UpdateVisuals();
    }
  }
  
  public void SetNext(TimeTrialFlag next)
  {
    if(this.Next != null && this.Next.Previous == this)
    {
      this.Next.Previous = null;
    }
    this.Next = next;
    if(this.Next != null)
    {
      this.Next.Previous = this;
    }
  }
  
  public void SetPrevious(TimeTrialFlag previous)
  {
    if(this.Previous != null && this.Previous.Next == this)
    {
      this.Previous.Next = null;
    }
    this.Previous = previous;
    if(this.Previous != null)
    {
      this.Previous.Next = this;
    }
  }
  
  public static TimeTrialFlag GetNearestFlag(
    TimeTrialFlag activeFlag,
    Vector3 point, 
    TimeTrialFlag[] flags, 
    Func<TimeTrialFlag,bool> filter = null)
  {
    float bestDistance = -1.0f;
    TimeTrialFlag best = null;
    
    FoxHole foxHole = null;
    TeleportPlatform teleport = null;
    
    if(activeFlag != null)
    {
      foxHole = activeFlag.GetComponent<FoxHole>();
      teleport = activeFlag.GetComponent<TeleportPlatform>();
      if(foxHole != null && foxHole.CanBeEntered && foxHole.TargetTransform != null)
      {
        TimeTrialFlag flag = foxHole.TargetTransform.GetComponent<TimeTrialFlag>();
        if(flag != null)
        {
          if(filter == null || filter(flag))
          {
            return flag;
          }
        }
      }
      
      if(teleport != null && teleport.TeleportTarget != null)
      {
        TimeTrialFlag flag = teleport.TeleportTarget.GetComponent<TimeTrialFlag>();
        if(flag != null)
        {
          if(filter == null || filter(flag))
          {
            return flag;
          }
        }
      }
    }
    
    for(int i = 0; i < flags.Length; ++i)
    {
      TimeTrialFlag flag = flags[i];
      if(flag == null || flag == activeFlag)
      {
        continue;
      }
      
      if(flag.gameObject.activeInHierarchy == false)
      {
        continue;
      }
      
      if(filter != null && filter(flag) == false)
      {
        continue;
      }
      
      FoxHole foxholeDest = flag.GetComponent<FoxHole>();
      if(foxholeDest != null && foxholeDest.CanBeEntered == false)
      {
        if(activeFlag == null)
        {
          continue;
        }
        
        if(foxHole == null)
        {
          continue;
        }
        
        if(foxHole.TargetTransform != foxholeDest.transform)
        {
          continue;
        }
      }

      if(flag.OnlySpecialLink)
      {
        continue;
      }
      
      Vector3 diff = flag.transform.position - point;
      float sqrDistance = diff.sqrMagnitude;
      if(best == null || sqrDistance < bestDistance)
      {
        bestDistance = sqrDistance;
        best = flag;
      }
    }
    return best;
  }
  
  public static void CalculateFlagPath()
  {
  }
  
  private void Reset()
  {
    // SIMPLY - If this flag has the fox hole entrance behavior, mark it as an entrance link
    //   so that the foxhole is not marked as in the path.
    FoxHole foxhole = GetComponent<FoxHole>();
    if(foxhole != null && foxhole.CanBeEntered)
    {
      IsEntranceLink = true;
    }
    
    // SIMPLE - If this flag has a teleport platform with a teleport target, we'll mark
    //   that the this flag is an entrance link.
    //
    //   SIMPLE - This is needed for flags leading up to the entrance as well
    //   as the flag on the exit of the teleporter
    TeleportPlatform teleportPlatform =  GetComponent<TeleportPlatform>();
    if(teleportPlatform != null && teleportPlatform.TeleportTarget != null)
    {
      IsEntranceLink = true;
    }
    
    Previous = Next = null;
    CalculateFlagPath();
  }

  private void Start()
  {
    if(Game.ActiveMode is TimeTrialModeController == false)
    {
      return;
    }

    if(First == null && Previous == null)
    {
      First = this;
    }
    if(Last == null && Next == null)
    {
      Last = this;
    }
    // SIMPLE - If this flag has the fox hole entrance behavior, mark it as an entrance link
    //   so that the foxhole is not marked as in the path.
    FoxHole foxhole = GetComponent<FoxHole>();
    if(foxhole != null && foxhole.CanBeEntered)
    {
      IsEntranceLink = true;
    }
    
    // SIMPLE - If this flag has a teleport platform with a teleport target, we'll mark
    //   that the this flag is an entrance link.
    //
    //   SIMPLE - This is needed for flags leading up to the entrance as well
    //   as the flag on the exit of the teleporter
    TeleportPlatform teleportPlatform =  GetComponent<TeleportPlatform>();
    if(teleportPlatform != null && teleportPlatform.TeleportTarget != null)
    {
      IsEntranceLink = true;
    }

    UpdateVisuals();
    
    _lastTimeID = Resettable.CreateID(LastRunTimeKey, transform.position);
    _bestTimeID = Resettable.CreateID(BestRunTimeKey, transform.position);
  }

  private void Update()
  {
    // SIMPLE - This is a sanity check to make sure we do have a sane
    //   process for finding the Current flag automatically.
    if(Current == null && Previous == null)
    {
      Current = this;
      VisualEnabled = true;
      UpdateVisuals();      
    }
  }

  private float CalculatePenaltyAndDestroyPrevious(TimeTrialFlag flag)
  {
    TimeTrialModeController controller = Game.ActiveMode as TimeTrialModeController;
    if(controller == null)
    {
      return 0.0f;
    }
    
    // How many were skipped?
    int traversed = 0;
    TimeTrialFlag temp = flag;
    while(temp != null && temp != Current)
    {
      temp = temp.Previous;
      traversed += 1;
    }
    
    TimeTrialFlag next;
    while(temp != flag)
    {
      next = temp.Next;
      temp.TriggerCollect(true);
      temp = next;
    }
    
    return traversed * controller.MissedFlagPenalty;
  }
  
  // Triggered when collected
  public void TriggerCollect(bool isPenalty = false)
  {
    if(_collected)
    {
      return;
    }
    
    _collected = true;
    throw new NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
  }
  
  protected override void OnPlayerEnter(PlayerController player)
  {
    // SIMPLY - This is kind of a hack to prevent the flag from being
    //   collected is a touch on the entrance of the foxhole makes it 
    //   self collect before we begin
    if(IsEntranceLink || (Previous != null && Previous.IsEntranceLink))
    {
      return;
    }

    TriggerCollect(); 
  }

  public static string ColoredDeltaTimeString(float current, float best)
  {
    float delta = current - best;
    string text = UIScoreScreen.FormatSeconds(delta);
    string color = delta <= 0 ? "#00ff00" : "#ff0000";
    return string.Format("<color={0}>{1}</color>", color, text);
  }

#if UNITY_EDITOR
  void OnDrawGizmos()
  {
    if(this.Previous != null)
    {
      bool connected = this.Previous.Next == this;
      Gizmos.color = connected ? Color.magenta : Color.red;
      
      if(!connected)
      {
        Gizmos.DrawSphere(transform.position, 1.0f);
      }
      
      Gizmos.DrawLine(this.transform.position, this.Previous.transform.position);
    }
    
    if(this.Next != null)
    {
      bool connected = this.Next.Previous == this;
      Gizmos.color = connected ? Color.magenta : Color.red;
      
      if(!connected)
      {
        Gizmos.DrawSphere(transform.position, 1.0f);   
      }
        
      Gizmos.color = this.Next.Previous == this ? Color.magenta : Color.red;
      Gizmos.DrawLine(this.transform.position, this.Next.transform.position);
    }
  }
#endif
}
