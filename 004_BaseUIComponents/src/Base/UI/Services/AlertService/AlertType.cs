/*
 * Declares five alert kinds: Success, Error, Warning, Info and Question.
 */
namespace Base.UI.Services.AlertService;

public enum AlertType { Success, Error, Warning, Info, Question }
