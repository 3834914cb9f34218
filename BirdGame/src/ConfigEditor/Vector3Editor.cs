/*
 * Edits a Vector3 config field through three child number editors found under the node names X, Y
 * and Z.
 */
using Godot;
using WelteVikGodot.Configuration;
using WelteVikGodot.Core;

namespace BirdGame.ConfigEditor;

public partial class Vector3Editor : FieldEditor
{
    private readonly CachedNode<NumberEditor> _x = new("X");
    private readonly CachedNode<NumberEditor> _y = new("Y");
    private readonly CachedNode<NumberEditor> _z = new("Z");
    
    private ConfigField _configField = null!;
    
    private NumberEditor X => _x.Get(this);
    private NumberEditor Y => _y.Get(this);
    private NumberEditor Z => _z.Get(this);
    
    public override void Initialize(ConfigField configField)
    {
        _configField = configField;

        // Each subfield is matched by its real member name and passed to the editor of the same
        // axis. Subfields with other names are skipped, and an axis with no matching subfield is
        // left uninitialized.
        foreach (ConfigField field in _configField.GetSubfields())
        {
            if (field.RealMemberName == "X")
            {
                X.Initialize(field);
            }

            if (field.RealMemberName == "Y")
            {
                Y.Initialize(field);
            }

            if (field.RealMemberName == "Z")
            {
                Z.Initialize(field);
            }
        }
    }
}
