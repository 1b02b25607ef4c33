// The page script in pages that the views rendered: the example host renders them, jsdom runs
// them with window.external standing for the control, recording what the page sends.
const { test, before } = require('node:test');
const assert = require('node:assert');
const { execFileSync } = require('node:child_process');
const fs = require('node:fs');
const os = require('node:os');
const path = require('node:path');
const { JSDOM } = require('jsdom');

const root = path.resolve(__dirname, '..', '..');
const layoutPage = path.join(os.tmpdir(), 'page-test-layout.html');
const designerPage = path.join(os.tmpdir(), 'page-test-designer.html');
const iconPage = path.join(os.tmpdir(), 'page-test-icons.html');

before(() => {
    const commands = ['OpenQueryLayoutFull|examples/layout.json|' + layoutPage, 'OpenVisualBuilder||' + designerPage, 'OpenIconSelection||' + iconPage, 'quit', ''].join('\n');
    execFileSync('mono', [path.join(root, 'examples/Host/bin/Debug/net48/Host.exe'), 'examples/settings.xml'], { cwd: root, input: commands });
});

async function open(file) {
    const sent = [];
    const dom = new JSDOM(fs.readFileSync(file, 'utf8'), {
        runScripts: 'dangerously',
        beforeParse(window) {
            Object.defineProperty(window, 'external', { value: { callFromScript: (json) => sent.push(JSON.parse(json)) } });
        }
    });
    const window = dom.window;
    if (window.document.readyState === 'loading') {
        await new Promise((resolve) => window.document.addEventListener('DOMContentLoaded', resolve));
    }
    // As UXBrowserRehosted.CallIntoHtml calls the page, and as InvokeSYSPROScriptFunction replies.
    const call = (name, data) => window.sysproInteropFunction('sysproInterop.callFromSYSPRO(' + JSON.stringify(name) + ', ' + JSON.stringify(data) + ');');
    const reply = (request, output, method) => call('executeScript', (method || request.CallbackMethod) + '(' + JSON.stringify({ OutputData: output, CallbackIndex: request.CallbackIndex }) + ');');
    const field = (path) => window.document.querySelector('[data-fieldpath="' + path + '"]');
    return { window, document: window.document, sent, call, reply, field };
}

const boundData = JSON.stringify({ Fields: {
    SYSPROKeyData: { Customer: { Value: '0000001' } },
    SOPop: { OrderNo: { Value: '000123', Caption: 'Sales order', ValueColor: '#008000' }, Quantity: { Value: '12' }, Customer: { Value: '0000001' },
             Sales: { Value: '3,8,5' }, Lines: { Line: ['Bicycle x 2', 'Helmet x 1'] }, Approver: { Value: 'Sam' } } } });

test('bindDataTo fills the bound fields and asks for the cards and tiles', async () => {
    const page = await open(layoutPage);
    assert.strictEqual(page.call('bindDataTo', JSON.stringify({ Application: 'ARSPEN', ComponentName: 'page-content', DataIn: boundData })), null);

    assert.strictEqual(page.field('SOPop.OrderNo').querySelector('.ux-value').textContent, '000123');
    assert.strictEqual(page.field('SOPop.OrderNo').querySelector('.ux-caption').textContent, 'Sales order');
    assert.strictEqual(page.field('SOPop.OrderNo').querySelector('.ux-value').style.color, 'rgb(0, 128, 0)');
    assert.strictEqual(page.field('SOPop.Quantity').querySelector('.ux-input').value, '12');
    assert.strictEqual(page.field('SOPop.Sales').querySelectorAll('.ux-bar').length, 3);
    assert.deepStrictEqual(Array.from(page.field('SOPop.Lines').querySelectorAll('li'), (li) => li.textContent), ['Bicycle x 2', 'Helmet x 1']);
    assert.strictEqual(page.field('SOPop.Approver').querySelector('.ux-value').textContent, 'Sam');

    const card = page.sent.find((r) => r.Operation === 'queryForCard');
    assert.deepStrictEqual([card.FinalParameter, card.KeyFieldValue], ['CUSTOMER', '"0000001"']);
    const tiles = page.sent.find((r) => r.Operation === 'queryForTiles');
    const tileId = JSON.parse(tiles.Application)[0];
    assert.strictEqual(tiles.KeyField, 'COMQTL');
    assert.deepStrictEqual(JSON.parse(tiles.KeyFieldValue), { Customer: '0000001' });
    assert.deepStrictEqual(JSON.parse(tiles.AdditionalField1), { [tileId]: 'ORDER_VALUE' });
    assert.deepStrictEqual(JSON.parse(JSON.parse(tiles.FinalParameter)[tileId]), { Currency: 'USD' });

    // The tile's own markup defines the bind function that receives the reply.
    page.reply(tiles, JSON.stringify({ Tiles: { Value: 12 } }));
    assert.match(page.document.querySelector('.tile-value').textContent, /"Value":12/);

    page.document.querySelector('.ux-tile').click();
    const click = page.sent.find((r) => r.AdditionalField1 === 'tileClicked');
    assert.deepStrictEqual([click.Application, click.KeyField, click.KeyFieldValue, click.FinalParameter],
        ['SOPop', '{"Currency":"USD"}', 'ORDER_VALUE', '{"Customer":"0000001"}']);
});

test('setFieldValue, setEnabled, grid lists and entry events', async () => {
    const page = await open(layoutPage);
    page.call('setFieldValue', JSON.stringify({ ParentName: 'SOPop', FieldName: 'OrderNo', PropertyName: 'Caption', Value: 'Order' }));
    page.call('setFieldValue', JSON.stringify({ ParentName: 'SOPop', FieldName: 'OrderNo', PropertyName: 'Value', Value: '777' }));
    assert.strictEqual(page.field('SOPop.OrderNo').querySelector('.ux-caption').textContent, 'Order');
    assert.strictEqual(page.field('SOPop.OrderNo').querySelector('.ux-value').textContent, '777');

    page.call('setEnabled', JSON.stringify({ Enable: false, FieldNames: ['SOPop.Quantity'] }));
    const input = page.field('SOPop.Quantity').querySelector('.ux-input');
    assert.strictEqual(input.disabled, true);

    const grid = fs.readFileSync(path.join(root, 'examples/grid.xml'), 'utf8');
    page.call('createGridList', JSON.stringify({ FieldName: 'StockGrid', GridData: grid, IsAppend: false }));
    page.call('refreshGridList', JSON.stringify({ FieldName: 'StockGrid', GridData: grid, IsAppend: true }));
    const rows = page.document.querySelectorAll('[data-gridfield="StockGrid"] tr');
    assert.deepStrictEqual([rows.length, rows[1].cells[1].textContent], [4, '4']);

    input.disabled = false;
    input.value = '15';
    input.dispatchEvent(new page.window.Event('change', { bubbles: true }));
    assert.deepStrictEqual(page.sent.filter((r) => r.AdditionalField1 === 'fieldChange').map((r) => [r.Application, r.KeyField]), [['SOPop.Quantity', '15']]);
});

test('a popup button click sends the answer', async () => {
    const page = await open(layoutPage);
    const html = '<div class="ux-popup"><label><input type="radio" data-optionid="hold" checked="checked" /></label>' +
        '<label><input type="checkbox" checked="checked" /></label><button class="ux-popup-button" data-buttonid="yes">Yes</button></div>';
    page.call('showPopupDialog', JSON.stringify({ Title: 'Approve', HtmlContent: html, Buttons: [{ ButtonId: 'yes' }] }));
    page.document.querySelector('.ux-popup-button').click();
    const answer = page.sent.find((r) => r.AdditionalField1 === 'popupDialogButtonClicked');
    assert.deepStrictEqual(JSON.parse(answer.Application), { ButtonIdClicked: 'yes', OptionIdSelected: 'hold', CheckBoxChecked: true });
    assert.strictEqual(page.document.getElementById('ux-popupdialog'), null);
});

test('context menus from the host and the clipboard menu of the page send their commands', async () => {
    const page = await open(layoutPage);
    page.call('showContextMenu', JSON.stringify({ HtmlContent: '<ul class="ux-contextmenu"><li class="ux-menuitem" data-action="print">Print</li></ul>', LocationX: 10, LocationY: 20 }));
    assert.strictEqual(page.document.getElementById('ux-contextmenu').style.left, '10px');
    page.document.querySelector('[data-action="print"]').click();
    page.document.body.dispatchEvent(new page.window.MouseEvent('contextmenu', { bubbles: true, clientX: 5, clientY: 5 }));
    page.document.querySelector('[data-clipboard="copy"]').click();
    assert.deepStrictEqual(page.sent.filter((r) => r.Operation === 'eventTrigged').map((r) => [r.AdditionalField1, r.Application]),
        [['contextMenuItemClicked', 'print'], ['clipboardCommandCalled', 'copy']]);
    assert.strictEqual(page.document.getElementById('ux-clipboardmenu'), null);
});

test('the icon page lists the icons and sends the one selected', async () => {
    const page = await open(iconPage);
    const icons = page.sent.find((r) => r.Operation === 'getIconsAvailable');
    page.reply(icons, JSON.stringify([{ Name: 'icon-letter-a', Description: 'icon-letter a' }]));
    page.document.querySelector('.ux-iconitem').click();
    const selected = page.sent.find((r) => r.AdditionalField1 === 'iconSelected');
    assert.deepStrictEqual([selected.Application, selected.KeyField], ['icon-letter-a', 'icon-letter a']);
});

test('replies are matched to their requests by CallbackIndex and errors are reported', async () => {
    const page = await open(layoutPage);
    page.call('bindDataTo', JSON.stringify({ ComponentName: 'page-content', DataIn: boundData }));
    const tiles = page.sent.find((r) => r.Operation === 'queryForTiles');
    const card = page.sent.find((r) => r.Operation === 'queryForCard');
    assert.notStrictEqual(tiles.CallbackIndex, card.CallbackIndex);

    page.reply(card, JSON.stringify({ Customer: { Name: 'Bikes Ltd' } }));
    assert.match(page.document.querySelector('.card-value').textContent, /Bikes Ltd/);
    assert.doesNotMatch(page.document.querySelector('.tile-value').textContent, /Bikes Ltd/);

    page.reply(tiles, JSON.stringify({ ErrorMessage: 'Logon refused' }), 'sysproInterop.interopCallbackReceived');
    assert.strictEqual(page.document.getElementById('ux-error').textContent, 'Logon refused');
    assert.strictEqual(page.sent[page.sent.length - 1].AdditionalField1, 'Request failed: Logon refused');
});

test('the designer returns its layout after a widget is added', async () => {
    const page = await open(designerPage);
    const model = page.sent.find((r) => r.Operation === 'getModel');
    page.reply(model, JSON.stringify({ Columns: [{ Index: 0, Widgets: [] }, { Index: 1, Widgets: [] }, { Index: 2, Widgets: [] }] }));
    const fields = page.sent.find((r) => r.Operation === 'getAvailableFields');
    assert.strictEqual(fields.KeyField, 'true');
    page.reply(fields, JSON.stringify({ Fields: { Field: [{ FieldPath: 'SOPop.OrderNo', Caption: 'Order number' }], SYSPROKeyData: { Customer: '1' } } }));
    assert.strictEqual(page.call('getUnsavedChanges', ''), 'false');

    page.document.getElementById('col-1').click();
    page.document.querySelector('.ux-fielditem').click();
    const render = page.sent.find((r) => r.Operation === 'getHtmlFromModel');
    assert.deepStrictEqual([render.KeyField, render.AdditionalField4], ['Widget', '"1"']);
    page.reply(render, JSON.stringify('<div class="ux-widget" data-id="' + JSON.parse(render.FinalParameter).Id + '">Order number</div>'));

    const layout = JSON.parse(page.call('getVisualBuilderLayout', ''));
    assert.strictEqual(layout.Columns[1].Widgets[0].FieldPath, 'SOPop.OrderNo');
    assert.strictEqual(layout.Columns[1].Widgets[0].TypeName, 'DataWidget');
    assert.strictEqual(page.document.querySelector('#col-1 .ux-widget').textContent, 'Order number');
    assert.strictEqual(page.call('getUnsavedChanges', ''), 'true');

    page.call('setVisualBuilderLayout', JSON.stringify([{ Index: 0, Widgets: [] }]));
    assert.strictEqual(JSON.parse(page.call('getVisualBuilderLayout', '')).Columns.length, 1);
    const column = page.sent[page.sent.length - 1];
    assert.deepStrictEqual([column.Operation, column.KeyField], ['getHtmlFromModel', 'Column']);
    page.reply(column, JSON.stringify('<div class="ux-column" id="col-0">replaced</div>'));
    assert.strictEqual(page.document.getElementById('col-0').textContent, 'replaced');
});
