using System;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Utility;
using IXRARIX.Data;


namespace IXRARIX.ConcreteBending.Data.Design.Plates
{
  /// <summary>
  /// A class that associates a plate with a design check.
  /// </summary>
  public class DesignPlate : BaseData
  {
    /// <summary>
    /// Static hook shared by every DesignPlate; when no factory is assigned, CreateVisual does
    /// nothing.
    /// </summary>
    public static Action<DesignPlate> GraphicsFactory;

    private readonly Plate plate;
    private readonly PlateDesign check;


    /// <summary>
    /// Constructs a new DesignPlate
    /// </summary>
    /// <param name="plate">The plate</param>
    /// <param name="check">The result of the design, if any</param>
    public DesignPlate(Plate plate, PlateDesign check) : base("DesignPlate")
    {
      // The plate is required because Name, selection and IsSelected all forward to it; check may
      // be null when no design exists.
      plate.AssertObject("plate sent to DesignPlate");

      this.plate = plate;
      this.check = check;
    }


    /// <summary>
    /// The plate
    /// </summary>
    public Plate Plate => plate;

    /// <summary>
    /// the design results
    /// </summary>
    public PlateDesign Check => check;


    // overrides of BaseData
    public override string Name
    {
      get => Plate.Name;
      // The name always comes from the plate, so renaming has to be done on the plate itself.
      set => throw new IXRARIXException("DesignPlate use their plate's name.");
    }

    public override string IsValid()
    {
      // Null here means valid; a DesignPlate adds no rules of its own.
      return null;
    }

    protected override void CreateVisual()
    {
      GraphicsFactory?.Invoke(this);
    }

    public override void PrivateProjectSelect(SelectAction action)
    {
      // Selection is forwarded to the plate, so selecting this object selects the plate it wraps.
      Plate.PrivateProjectSelect(action);
    }

    public override bool IsSelected => Plate.IsSelected;

    public override bool DefersSelection => true;
  }
}
