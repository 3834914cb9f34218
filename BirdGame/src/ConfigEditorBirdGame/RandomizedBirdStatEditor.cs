/*
 * Edits a RandomizedBirdStat config field by handing its Base and Variance subfields to two child
 * number editors looked up by node name; any other subfield is ignored.
 */
using BirdGame.ConfigEditor;
using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.ConfigEditorBirdGame
{
    public partial class RandomizedBirdStatEditor : FieldEditor
    {
        /// <summary>
        /// The string must match the child node's name in this editor's scene.
        /// </summary>
        private readonly CachedNode<NumberEditor> _baseEditor = new ("BaseNumberEditor");

        private readonly CachedNode<NumberEditor> _varianceEditor = new ("VarianceNumberEditor");

        private NumberEditor BaseEditor => _baseEditor.Get(this);

        private NumberEditor VarianceEditor => _varianceEditor.Get(this);

        private ConfigField _configField;

        public override void Initialize(ConfigField configField)
        {
            _configField = configField;

            foreach (var subfield in _configField.GetSubfields())
            {
                // Comparing against nameof keeps this match in step if the RandomizedBirdStat
                // members are renamed.
                if (subfield.RealMemberName == nameof(RandomizedBirdStat.Base))
                    BaseEditor.Initialize(subfield);

                if (subfield.RealMemberName == nameof(RandomizedBirdStat.Variance))
                    VarianceEditor.Initialize(subfield);
            }
        }
    }
}
