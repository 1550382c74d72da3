namespace Cydevel.Core.Api
{
	/// <summary>
	/// Numeric values are the codes carried in DataPackage responses, so a value must not be
	/// renumbered. Ok = 200 sits apart from the 80xxx and 8404x error ranges, and members are not
	/// in numeric order.
	/// </summary>
	public enum ReferralCode
	{
		/// <summary>
		/// требование выполнено успешно
		/// </summary>
		Ok = 200,

		/// <summary>
		/// истек срок действия сессии
		/// </summary>
		ReferralInvalidSession = 80005,

		/// <summary>
		/// карта не найдена
		/// </summary>
		ReferralCardNotFound = 84043,

		/// <summary>
		/// тип клиентской карты запрещен условиями регистрации в реферальной программе
		/// </summary>
		ReferralCardTypeIsBlocked = 80001,

		/// <summary>
		/// тип карты реферала, указанный в запросе, запрещен условиями регистрации в реферальной программе
		/// </summary>
		ReferralReferrerCardTypeIsBlocked = 80002,

		/// <summary>
		/// В системе карта с таким номером уже зарегистрирован у другого клиента
		/// </summary>
		ReferralCardNumberAlreadyInUse = 80003,

		/// <summary>
		/// В системе телефон уже зарегистрирован у другого клиента
		/// </summary>
		ReferralPhoneAlreadyInUse = 80004,

		/// <summary>
		/// в результате списания бонусы на карте будут отрицательными
		/// </summary>
		ReferralNotEnoughBonuses = 80006,

		/// <summary>
		/// телефон не зарегистрирован в системе
		/// </summary>
		ReferralInvalidPhoneNumber = 80007,

		/// <summary>
		/// код подтверждения не совпадает
		/// </summary>
		ReferralInvalidConfirmationCode = 80008,

		/// <summary>
		/// вместо указанного карты реферала указан клиент, с которого сначала нужно снять привязку к той карте реферала, к которой он у Вас уже привязан
		/// </summary>
		ReferralReferrerCantBeChanged = 80009,

		/// <summary>
		/// Расчетная сумма скидки не может иметь отрицательное значение, для этого почта уже была получена в текущем месяце
		/// </summary>
		ReferralDiscountCantBeNegative = 80010,

		/// <summary>
		/// создание дебетовой операции не разрешено условиями текущей рассылки (указаны условия по сумме, дате и в чеке задействованы другие товары)
		/// </summary>
		ReferralCreditAccountError = 80011,

		/// <summary>
		/// при создании дебетовой операции была допущена ошибка
		/// </summary>
		ReferralSaleError = 80012,

		/// <summary>
		/// и/или все обязательные поля не заполнены,
		///
		/// ошибка при обработке запроса на стороне сервера
		///
		/// например: деление на 0,
		///
		/// любая трассировка на текст и/или данные запроса
		///
		/// SQL-запрос, в результате выполнения которого возникла ошибка
		/// </summary>
		ReferralInvalidRequest = 80400,

		/// <summary>
		/// необработанная системная ошибка
		/// </summary>
		ReferralUnexpectedError = 80500,
		/// <summary>
		/// стратегия используется в комбинации со стратегией карты, но такой стратегии нет
		///
		/// или
		///
		/// стратегия не существует и/или не подключена системе
		/// </summary>
		ReferralCardStrategyNotFound = 84041,

		/// <summary>
		/// клиент не существует
		/// </summary>
		ReferralClientNotFound = 84042,

		/// <summary>
		/// карта реферальной программы не найдена
		/// </summary>
		ReferralReferrerCardNotFound = 84044,

		/// <summary>
		/// клиент с таким идентификатором не найден
		/// </summary>
		ReferralClientWithSpecifiedIdentificatorNotFound = 84045,
	}
}
