/*
 * One attack or release effect shown as an icon in a panel, reading its ID, keywords, attack flag
 * and database ID from the DvqmProperty it wraps. Title, ImagePath, Category and IsSelected are
 * plain settable values filled in and changed by the panel and the manager.
 */
using Ralleria.VOCALOID.VDM;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class AttackReleaseEffectIcon : UserControl
    {
        private readonly DvqmProperty property;

        /// <summary>
        /// ID and NameID both return the property's ID.
        /// </summary>
        public int ID { get => this.property.ID; }

        public string Title { get; set; } = string.Empty;

        public string ImagePath { get; set; } = string.Empty;

        /// <summary>
        /// Keyword 0 is the image name; a missing keyword gives an empty string.
        /// </summary>
        public string ImageName { get => this.property.GetKeyword(0)?.Trim() ?? string.Empty; }

        public AttackReleaseEffectCategory Category { get; set; }

        /// <summary>
        /// Index of the category keyword (pitch, dynamic, tone or ornamentation), between the image
        /// name and the preview file name.
        /// </summary>
        public const ulong CATEGORY = 1;

        /// <summary>
        /// Keyword 2 is the preview file name, with an empty string when it is missing.
        /// </summary>
        private string PreviewFileName { get => this.property.GetKeyword(2) ?? string.Empty; }

        public bool IsAttack { get => this.property.IsAttack; }

        /// <summary>
        /// -1 when the property has no parent database.
        /// </summary>
        public int DBID
        {
            get
            {
                DvqmDB parent = this.property.Parent;
                if (parent != null)
                {
                    return parent.ID;
                }
                return -1;
            }
        }

        public int NameID
        {
            get
            {
                return this.property.ID;
            }
        }

        public bool HasVibrato
        {
            get
            {
                return this.property.HasVibrato;
            }
        }

        public bool IsSelected { get; set; }

        /// <summary>
        /// The property is required; the ID, keyword and flag getters read it without a null check.
        /// </summary>
        public AttackReleaseEffectIcon(DvqmProperty property)
        {
            this.property = property;
        }
    }
}
