/*
 * Shows a countdown to a target time. While enabled, a coroutine rewrites the text every second as
 * "Ends in:" plus days, hours and minutes. It skips zero days or hours and stops when the object
 * goes inactive or the text is unassigned. One minute is added so the minutes round up: 2h 30min
 * 20s left shows "2h 31min". A past target reads 0min. The target is compared with
 * DateTime.UtcNow, so it is expected in UTC.
 */
using UnityEngine; using UnityEngine.UI; using System; using System.Collections; public class IapPromotionTimer : MonoBehaviour{

  public Text offerTimer;
  DateTime nextOfferReceiveTime;

  Coroutine _offerTimer;

  string notification = "<size=32>Ends in:</size>\n";

  TimeSpan timeLeft;
  string days;
  string hours;

  void OnEnable()
  {
      if (_offerTimer != null && offerTimer != null)
          StopCoroutine(OfferTimer());
      _offerTimer = StartCoroutine(OfferTimer());
  }

  void OnDisable()
  {
      if (_offerTimer != null)
          StopCoroutine(_offerTimer);
      _offerTimer = null;
  }

  IEnumerator OfferTimer()
  {
      while (gameObject != null && gameObject.activeSelf && offerTimer != null)
      {
          timeLeft = nextOfferReceiveTime - DateTime.UtcNow + TimeSpan.FromMinutes(1);
          if (timeLeft < TimeSpan.Zero)
              timeLeft = TimeSpan.Zero;
          days = (timeLeft.Days <= 0) ? string.Empty : timeLeft.Days + "d ";
          hours = (timeLeft.Hours <= 0) ? string.Empty : timeLeft.Hours + "h ";

          offerTimer.text = notification + days + hours + timeLeft.Minutes + "min";

          yield return new WaitForSeconds(1);
      }

      _offerTimer = null;
  }

  public void NextOfferReceiveTime(DateTime next)
  {
      this.nextOfferReceiveTime = next;
  }
}
