/*
 * Wraps a Filegroup model as a data-grid row. Most properties read the wrapped model on every
 * access, so changes to it show up on the next read. Size and age are also offered as formatted
 * strings, and two rating values are derived from the positive and negative counts. Members are
 * virtual so that subclasses can replace them; Inlines returns null here.
 */
using Selberex.Models;
using System;
using System.Collections.Generic;
using System.Windows.Documents;

namespace Selberex.Panes {
	public class FilegroupDataGridItem : IDataGridItem, Views.IModelDataGridItem {
		public FilegroupDataGridItem(Filegroup filegroup) {
			Filegroup = filegroup;
		}

		public Filegroup Filegroup { get; set; }

		public virtual string Subject {
			get { return Filegroup.Subject; }
		}

		public virtual string ReadableSize {
			get { return Util.Size.FormatSize(Size); }
		}

		public virtual string ReadableAge {
			get { return Util.Time.DistanceOfTimeInWords(Date); }
		}

		public virtual long Size {
			get { return Filegroup.Size; }
		}

		public virtual DateTime Date {
			get { return Filegroup.Date; }
		}

		public virtual string NfoFileId {
			get { return Filegroup.NfoFileId; }
		}

		public virtual int NeedsPassword {
			get { return Filegroup.NeedsPassword; }
		}

		/// <summary>
		/// Yields 1 plus the positive share minus the negative share, so it ranges from 0 to 2.
		/// With no ratings it returns 1, the same as a tied vote; for example, 3 positive and 1
		/// negative give 1 + 0.75 - 0.25 = 1.5.
		/// </summary>
		public virtual double SortableRating {
			get {
				double rating = 1;
				int ratingCount = Filegroup.PositiveRatings + Filegroup.NegativeRatings;

				if (ratingCount == 0) {
					return rating;
				}

				rating += (double) Filegroup.PositiveRatings/ratingCount - (double) Filegroup.NegativeRatings /
				          ratingCount;
				return rating;
			}
		}

		/// <summary>
		/// Positive share from 0 to 1, or null when nothing is rated. Casting to float before the
		/// addition avoids integer division; for example, 3 positive and 1 negative give 0.75.
		/// </summary>
		public virtual float? Rating {
			get {
				if (Filegroup.PositiveRatings == 0 && Filegroup.NegativeRatings == 0) {
					return null;
				}

				return Filegroup.PositiveRatings /
				       ((float) Filegroup.NegativeRatings + Filegroup.PositiveRatings);
			}
		}

		public virtual IEnumerable<Inline> Inlines {
			get { return null; }
		}

		public string Newsgroups {
			get {
				// This is the only member that checks for a missing Filegroup; the other getters
				// dereference it directly.
				if (Filegroup == null) {
					return null;
				}

				// A null newsgroup list gives an empty string, while a null Filegroup gives null.
				return Filegroup.Newsgroups == null
					       ? ""
					       : string.Join(", ", Filegroup.Newsgroups);
			}
		}

		public virtual System.Windows.Visibility Visibility {
			get { return System.Windows.Visibility.Visible; }
		}

		public Filegroup.MediaTypeEnum MediaType {
			get { return Filegroup.MediaType; }
		}

		public string Id {
			get { return Filegroup.Id; }
		}
	}
}
