/*
 * Represents a named teleporter position on the map whose availability can be reset.
 * OnAfterItemParse records isAvailable as the baseline and Reset writes that baseline back, so
 * parsing must come first for Reset to restore a meaningful value. MoveHere asks the main FSM to
 * teleport only while isAvailable is true.
 */
using FileHelpers;
using Fenratro.FSM.Main;
using Fenratro.Resource;
using UnityEngine;

namespace Fenratro.Data
{
	public class TeleporterItem : Item, ITeleporterInfo, IMapInfoBase, IResettable, IAfterItemParse
	{
	    private string nameField;
	    private Vector3 positionField;
	    private bool isAvailableField;

	    [DisplayName("名稱")]
	    [FileHelpers.FieldOrder(5)]
	    public string Name
	    {
		    get => this.nameField;
		    set
		    {
			    if (string.Equals(this.nameField, value))
			    {
				    return;
			    }
			    this.nameField = value;
			    OnPropertyChanged(nameof(Name));
		    }
	    }
	
	    [DisplayName("位置")]
	    [FileHelpers.FieldOrder(10)]
	    [FileHelpers.FieldConverter(typeof(Vector3Converter))]
	    public Vector3 Position
	    {
		    get => this.positionField;
		    set
		    {
			    if (this.positionField == value)
			    {
				    return;
			    }
			    this.positionField = value;
			    OnPropertyChanged(nameof(Position));
		    }
	    }
	    [FileHelpers.FieldHidden]
	    public bool isAvailable
	    {
		    get => this.isAvailableField;
		    set
		    {
			    if (this.isAvailableField == value)
			    {
				    return;
			    }
			    this.isAvailableField = value;
			    OnPropertyChanged(nameof(isAvailable));
		    }
	    }
	    [FileHelpers.FieldHidden]
	    private bool originalIsAvailable;
	
	    public void MoveHere() => MoveHere((GameObject)null);
	
	    public void MoveHere(GameObject gameObject)
	    {
		    if (!this.isAvailable)
			    return;
		    // The target is one unit above Position, sent in a TelporterEventArgs with the
		    // "TELEPORTER" event.
		    Game.FSM.SendEvent("TELEPORTER", new TelporterEventArgs()
		    {
			    Position = this.Position + Vector3.up
		    });
	    }
	
	    private void Move(GameObject gameObject)
	    {
		    // The cast to UnityEngine.Object uses Unity's equality, which also treats destroyed
		    // objects as null; a null target moves the player instead.
		    if ((Object) gameObject == (Object) null)
			    Game.PlayerFSM.Player.transform.position = this.Position + Vector3.up;
		    else
			    gameObject.transform.position = this.Position + Vector3.up;
	    }
	
	    public void OnAfterItemParse(IResourceProvider res, IDataProvider data) => this.originalIsAvailable = this.isAvailable;
	
	    public void Reset() => this.isAvailable = this.originalIsAvailable;
	}
}
