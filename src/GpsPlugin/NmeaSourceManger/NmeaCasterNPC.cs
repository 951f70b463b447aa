using System;
using System.ComponentModel;
using GnssTool.NMEA;
using WELNEVEL.SystemEx;

namespace WELNEVEL.NAVIS.Plugins.GpsPlugin
{
	/// <summary>
	/// Class NmeaCasterNPC.
	/// </summary>
	internal class NmeaCasterNPC : NmeaCaster, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called when [property changed].
		/// </summary>
		/// <param name="expression">The expression.</param>
		protected void OnPropertyChanged(System.Linq.Expressions.Expression<Func<object>> expression)
		{
			// The property name is read from the lambda, so renaming Sources keeps the
			// notification in step.
			OnPropertyChanged(Property.GetPropertyName(expression));
		}

		/// <summary>
		/// Called when [property changed].
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected void OnPropertyChanged(string propertyName)
		{
			// Nothing is raised while no handler is attached.
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NmeaCasterNPC"/> class.
		/// </summary>
		public NmeaCasterNPC()
			: base()
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NmeaCasterNPC"/> class.
		/// </summary>
		/// <param name="sources">The sources.</param>
		public NmeaCasterNPC(SourceHandler[] sources)
			: base(sources)
		{
			OnPropertyChanged(() => Sources);
		}

		/// <summary>
		/// Adds the source.
		/// </summary>
		/// <param name="source">The source.</param>
		public override void AddSource(SourceHandler source)
		{
			// Each override changes the collection in the base first and then raises Sources, so
			// bound lists refresh against the updated contents.
			base.AddSource(source);
			OnPropertyChanged(() => Sources);
		}

		/// <summary>
		/// Removes the source.
		/// </summary>
		/// <param name="source">The source.</param>
		public override void RemoveSource(SourceHandler source)
		{
			base.RemoveSource(source);
			OnPropertyChanged(() => Sources);
		}
		/// <summary>
		/// Removes the source.
		/// </summary>
		/// <param name="id">The id.</param>
		public override void RemoveSource(string id)
		{
			// The same applies when removing by id: the notification follows the removal.
			base.RemoveSource(id);
			OnPropertyChanged(() => Sources);
		}

		/// <summary>
		/// Clears the sources.
		/// </summary>
		public override void ClearSources()
		{
			base.ClearSources();
			OnPropertyChanged(() => Sources);
		}
	}
}
