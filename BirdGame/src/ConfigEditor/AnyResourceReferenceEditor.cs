/*
 * Delegates editing of a config field to a child ResourceReferenceLink node, passing the field's
 * associated type and a refresh callback.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.ConfigEditor
{
    public partial class AnyResourceReferenceEditor : FieldEditor
    {
        public override void Initialize(ConfigField field)
        {
            _resourceReferenceEditor.Get(this).Initialize(field, field.AssociatedType, Refresh);
        }

        readonly CachedNode<ResourceReferenceLink> _resourceReferenceEditor = new CachedNode<ResourceReferenceLink>((NodePath)"ResourceReferenceLink");

        /// <summary>
        /// Callback handed to the link during Initialize.
        /// </summary>
        private void Refresh() 
        {
            
        }
    }
}
