using UnityEngine;


namespace Zenlalio {
	/// <summary>
	/// Base interface of the local notification.
	/// </summary>
	public interface ILocalNotification {
		
		/// <summary>
		/// Initialize local notification resource.
		/// </summary>
		void Initialize();
		/// <summary>
		/// Gets a value indicating whether this <see cref="ILocalNotification"/> is notification permitted.
		/// </summary>
		/// <value><c>true</c> if is notification permitted; otherwise, <c>false</c>.</value>
		bool IsNotificationPermitted();
		/// <summary>
		/// Opens the app settings. (for iOS)
		/// </summary>
		void OpenAppSetting();
		/// <summary>
		/// Register the notification.
		/// </summary>
		/// <param name="delayTime">Delay time.</param>
		/// <param name="message">Message.</param>
		/// <param name="title">Title.</param>
		void Register(int delayTime, string message, string title);
		/// <summary>
		/// Cancels all notifications.
		/// </summary>
		void CancelAll();
	}
}
